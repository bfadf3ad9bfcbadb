/*
 * Moves a camera in a straight line from a start point to an end point at a set speed, reporting
 * progress each frame and handing the camera over on arrival. The object hides itself in Awake,
 * then ActivateCamera shows it, puts the camera at the start and stores the callbacks that Update
 * uses.
 */
using UnityEngine;

public class MovingCameraController : MonoBehaviour
{
    [Space] public Transform startPoint;
    public Transform endPoint;
    public Vector3 rotation;

    [Space] public Camera Camera;

    private OnCameraInLastPosition onCameraInLastPositionDelegate;
    private OnCameraPositionChange onCameraPositionChangeDelegate;
    private float maxDistance;
    public float speed = 1f;
    [Space] public float switchDistance = .05f;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void Start()
    {
        // Measured once, so moving the points later won't change the total passed to the progress
        // callback.
        maxDistance = Vector3.Distance(startPoint.position, endPoint.position);
    }

    public void ActivateCamera(OnCameraInLastPosition onCameraInLastPositionDelegate,
        OnCameraPositionChange onCameraPositionChangeDelegate)
    {
        gameObject.SetActive(true);
        Camera.transform.position = startPoint.position;

        this.onCameraInLastPositionDelegate = onCameraInLastPositionDelegate;
        this.onCameraPositionChangeDelegate = onCameraPositionChangeDelegate;
    }

    private void Update()
    {
        if (onCameraPositionChangeDelegate != null)
            onCameraPositionChangeDelegate(Vector3.Distance(startPoint.position, Camera.transform.position), maxDistance);

        // Arrival also needs the arrival callback; without it the camera stays at the end point
        // and this object stays active.
        if (Vector3.Distance(Camera.transform.position, endPoint.position) < switchDistance
            && onCameraInLastPositionDelegate != null && Camera != null)
        {
            gameObject.SetActive(false);
            onCameraInLastPositionDelegate(Camera);
            return;
        }

        // MoveTowards never overshoots; speed 1 at 60 fps moves about 0.017 units per frame.
        Camera.transform.position =
            Vector3.MoveTowards(Camera.transform.position, endPoint.position, Time.deltaTime * speed);
        Camera.transform.rotation = Quaternion.Euler(rotation);
    }

    public delegate void OnCameraInLastPosition(Camera camera);

    /// <summary>
    /// Dividing currentDistance by maxDIstance gives progress from start towards end.
    /// </summary>
    public delegate void OnCameraPositionChange(float currentDistance, float maxDIstance);
}
