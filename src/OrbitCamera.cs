/*
 * Keeps its transform at distance from orbitTarget, aimed by a pitch and yaw pair. GestureDetector
 * drags change the angles and snap position and rotation at once, while MoveCameraToStartPosition
 * tweens back to startAngles.
 */
using DG.Tweening;
using RALNEDEX;
using UnityEngine;

/// <summary>
/// Orbits its own transform around orbitTarget while the player drags.
/// </summary>
public class OrbitCamera : MonoBehaviour
{
    public Transform orbitTarget;

    public float distance = 6f;
    public float speed = 0.2f;
    public Vector2 startAngles = new Vector2(15f, 30f);
    public float minVerticalAngle = 5f;
    public float maxVerticalAngle = 60f;

    public event GestureDetector.MoveDelegate OnCameraMoveEvent;

    private Vector2 angles;

    void OnEnable()
    {
        if (GestureDetector.Instance)
        {
            GestureDetector.Instance.onMove += OnMove;
        }
    }

    void OnDisable()
    {
        if (GestureDetector.Instance)
        {
            GestureDetector.Instance.onMove -= OnMove;
        }
    }

    /// <summary>
    /// Tweens back to the start view of the target over the given time.
    /// </summary>
    public void MoveCameraToStartPosition(float seconds)
    {
        angles = startAngles;
        transform.DOMove(OrbitPosition(), seconds);
        transform.DORotate(new Vector3(angles.x, angles.y, 0f), seconds);
    }

    private void OnMove(Vector2 moveVector)
    {
        if (orbitTarget == null || moveVector.magnitude == 0f)
        {
            return;
        }

        // Any running tween is finished first, so a start-position tween cannot overwrite the
        // dragged position on later frames.
        transform.DOComplete();
        // A drag of (0, 10) at speed 0.2 lowers the pitch by 2°, kept between 5 and 60; yaw grows
        // without limit.
        angles.x = Mathf.Clamp(angles.x - moveVector.y * speed, minVerticalAngle, maxVerticalAngle);
        angles.y += moveVector.x * speed;
        transform.position = OrbitPosition();
        transform.rotation = Quaternion.Euler(angles.x, angles.y, 0f);

        if (OnCameraMoveEvent != null)
        {
            OnCameraMoveEvent(moveVector);
        }
    }

    private Vector3 OrbitPosition()
    {
        // Rotates Vector3.back by the angles: at (0, 0) and distance 6, the camera sits 6 units
        // behind the target along -z.
        return orbitTarget.position + Quaternion.Euler(angles.x, angles.y, 0f) * Vector3.back * distance;
    }
}
