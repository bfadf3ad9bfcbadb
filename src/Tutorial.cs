using UnityEngine;
using System.Collections;

/// <summary>
/// Shows a target object after a delay on first enable, then records in PlayerPrefs under prefsTag
/// that it has been seen.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public bool showImmediately;

	[Space]
	public GameObject target;
	[Space]
	public float delayTime;
	public string prefsTag = "tutorial";

	public bool Viewed
	{
		get
		{
			// Any stored value other than 1 counts as not viewed.
			return (PlayerPrefs.GetInt (prefsTag, 0) == 1);
		}
		internal set
		{
			PlayerPrefs.SetInt (prefsTag, value==true?1:0);
		}
	}

	void OnEnable ()
	{
		// The target is hidden on every enable, so it only appears once the delay has run.
		target.SetActive (false);
		if (Viewed == false || showImmediately) {
			StartCoroutine (ShowTutorial ());
		}
	}

	void OnDisable ()
	{
		// Disabling before the delay ends leaves Viewed unset, so the tutorial shows again next
		// time.
		StopAllCoroutines ();
	}

	IEnumerator ShowTutorial ()
	{
		yield return new WaitForSeconds (delayTime);
		target.SetActive (true);
		Viewed = true;
	}
}
