// Stand-in for the native share sheet plug-in: writes the shared text to the log.
using UnityEngine;

public class NativeShare : MonoBehaviour
{
    public string url;

    public void Share(string text)
    {
        Debug.Log("Share: " + text);
    }
}
