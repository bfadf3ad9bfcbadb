/*
 * Holds the label and in-app purchase button of the garage's Closed overlay.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ClosedOverlayHolder : MonoBehaviour
{
    public Text text;
    public IAPButton iapButton;
}
