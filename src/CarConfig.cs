/*
 * Holds a car's display icon and name, set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class CarConfig : MonoBehaviour
{
    public Sprite CarIcon;
    public string CarName="Car";
}
