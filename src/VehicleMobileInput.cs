using EVP;
using UnityEngine;

/// <summary>
/// The input prefab's driver: steers the target from the prefab's ArrowsInput or, with none, from
/// the accelerometer, and drives it in the selected gear.
/// </summary>
public class VehicleMobileInput : MonoBehaviour
{
    public enum Transmission
    {
        P,
        R,
        N,
        D
    }

    public VehicleController target;

    public float throttle = 1f;

    private ArrowsInput arrows;

    public Transmission TransInput { get; private set; }

    void Awake()
    {
        arrows = GetComponentInChildren<ArrowsInput>();
    }

    void Update()
    {
        if (target)
        {
            target.steerInput = arrows ? arrows.GetInput() : Input.acceleration.x;
            ApplyTransmission();
        }
    }

    public void setCurrentTransmissionMode(Transmission mode)
    {
        TransInput = mode;
        // Applied at once too, so the gear holds while this input object is hidden.
        if (target)
        {
            ApplyTransmission();
        }
    }

    /// <summary>
    /// Back to P with no steering.
    /// </summary>
    public void Reset()
    {
        setCurrentTransmissionMode(Transmission.P);
        if (target)
        {
            target.steerInput = 0f;
        }
    }

    private void ApplyTransmission()
    {
        // D and R give a fixed throttle either way, N none, and P holds the car with both brakes.
        target.throttleInput = TransInput == Transmission.D ? throttle : (TransInput == Transmission.R ? -throttle : 0f);
        target.brakeInput = TransInput == Transmission.P ? 1f : 0f;
        target.handbrakeInput = target.brakeInput;
    }
}
