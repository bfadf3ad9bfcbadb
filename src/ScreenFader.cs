/*
 * Fades an Image from startColor toward endColor, then fades it back after showLogoDelay seconds.
 * Once the image has nearly vanished, it asks SceneLoader to load scene nextlevelIndex, unless
 * that index is -1, and disables itself.
 */
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    private Image image;
    public float fadeSpeed = 1.5f;
    public float showLogoDelay = 5;
    public int nextlevelIndex = -1;
    
    [Header("Fade colors")]
    public Color32 startColor = new Color32(255, 255, 255, 0);
    public Color32 endColor = Color.white;

    /// <summary>
    /// True while fading toward endColor. ShowLogo, run once by Invoke, sets it to false to fade
    /// back.
    /// </summary>
    bool up = true;

    void Awake()
    {
        image = GetComponent<Image>();
        image.color = startColor;
        Invoke("ShowLogo", showLogoDelay);
    }

    void ShowLogo()
    {
        up = false;
    }

    void Update()
    {
        if (up)
        {
            image.color = Color32.Lerp(image.color, endColor, fadeSpeed * Time.time);
        }
        else
        {
            image.color = Color32.Lerp(image.color, startColor, fadeSpeed * Time.time);
            // Loads once alpha has dropped to 0.01, and disables itself so the load is requested
            // only once.
            if (image.color.a <= .01f && nextlevelIndex != -1)
            {
                SceneLoader.LoadScene(nextlevelIndex, true, true);
                enabled = false;
            }
        }
    }
}
