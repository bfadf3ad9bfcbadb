/*
 * Holds a video dialog's image and button, and passes a video click on to onVideoClick.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VideoDialogHolder : MonoBehaviour
{
	public Image image;
	public Button button;
	public UnityEvent onVideoClick;

	[HideInInspector]
	public TuningController.ColorState entity;

	public void OnVideoClick()
	{
		onVideoClick.Invoke ();
	}
}
