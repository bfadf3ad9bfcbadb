/*
 * Holds a menu button's lock overlay, image, label and Button references.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonHolder : MonoBehaviour
{
    public GameObject lockOverlay;
    public Image image;
    public Text text;
    public Button button;
}
