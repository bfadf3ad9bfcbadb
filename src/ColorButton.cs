/*
 * References one garage colour button's image, button, lock child and time label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorButton : MonoBehaviour
{
    public Image image;
    public Button button;
    public GameObject lockObject;
    public Text timeText;
}
