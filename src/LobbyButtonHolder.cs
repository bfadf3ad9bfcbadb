/*
 * Holds a Text label and the inGameObject object for one button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyButtonHolder : MonoBehaviour
{
    public Text text;
    public GameObject inGameObject;
}
