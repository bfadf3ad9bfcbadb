using UnityEngine;

/// <summary>
/// Destroys its object once timeout seconds have passed. A timeout of zero or less destroys it on
/// the first Update.
/// </summary>
public class SelfDestruct : MonoBehaviour
{
    public float timeout = 3.0f;

    // Use this for initialization
    void Start()
    {
	
    }
	
    // Update is called once per frame
    void Update()
    {
        timeout -= Time.deltaTime;
        
        if (timeout <= 0)
        {
            Destroy(gameObject);
        }
    }
}
