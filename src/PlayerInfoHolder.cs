/*
 * Holds the UI references of one player card; PUNMenu.FillPlayerData fills them, and Clear resets
 * them to blanks and zeros.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoHolder : MonoBehaviour
{
    public GameObject mainPanel;
    public GameObject placeholderObject;

    [Space]
    public Image CarIcon;
    public Text NameText;
    public Image ratingStar;
    public Text levelText;
    public Text xpText;
    public Text wins;
    public Text looses;
    public Text winLooseRate;
    public GameObject readyObject;

    /// <summary>
    /// Each reference passes Unity's null test first, so cards missing some elements still clear;
    /// mainPanel, placeholderObject and ratingStar are left as they are.
    /// </summary>
    public void Clear()
    {
        if (CarIcon)
        {
            CarIcon.sprite = null;
        }
        if (NameText)
        {
            NameText.text = string.Empty;
        }
        if (levelText)
        {
            levelText.text = "0";
        }
        if (wins)
        {
            wins.text = "0";
        }
        if (looses)
        {
            looses.text = "0";
        }
        if (winLooseRate)
        {
            winLooseRate.text = "0.0";
        }
        if (xpText)
        {
            xpText.text = string.Empty;
        }
        if (readyObject)
        {
            readyObject.SetActive(false);
        }
    }
}
