/*
 * Plays the menu's moving cameras one after another in a loop, fading a full-screen image in near
 * the end of each path and out again as the next camera starts.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class MainMenuCameraController : MonoBehaviour
{
    [Serializable]
    public class AnimationConfig
    {
        public float startFadeOnPathDistance = 1f;
        public float fadeAnimationDurationSeconds = 1f;
    }

    public AnimationConfig animationConfig;
    public Image fadeSprite;

    public Camera mainCamera;
    public MovingCameraController[] movingCameras;

    int currentIndex = 0;

    //animation

    bool fadeStarted = false;

    void Start()
    {
        if (movingCameras != null && movingCameras.Length > 0)
        {
            // A zero duration makes the screen opaque at once, so the first camera fades in from
            // it.
            fadeSprite.DOFade(1f, 0f);
            ActivateCamera();
        }
    }

    void OnCameraMovingFinished(Camera camera)
    {
        currentIndex = (currentIndex + 1) % movingCameras.Length;
        if (currentIndex >= 0 && currentIndex < movingCameras.Length)
        {
            ActivateCamera();
        }
    }

    void OnCameraPositionChange (float currentDistance, float maxDistance)
    {
        // For example, a 10-unit path with startFadeOnPathDistance 1 starts fading past 9 units;
        // fadeStarted keeps the tween from restarting on later updates.
        if(currentDistance > maxDistance - animationConfig.startFadeOnPathDistance && !fadeStarted)
        {
            fadeStarted = true;
            fadeSprite.DOFade(1f, animationConfig.fadeAnimationDurationSeconds);
        }
    }

    void ActivateCamera()
    {
        fadeSprite.DOFade(0f, animationConfig.fadeAnimationDurationSeconds);
        fadeStarted = false;
        movingCameras[currentIndex].ActivateCamera(OnCameraMovingFinished, OnCameraPositionChange);
    }

    void Update()
    {

    }
}
