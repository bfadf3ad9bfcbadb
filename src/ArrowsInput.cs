/*
 * Smooths the difference between right and left steering into one signed value, read through
 * GetInput.
 */
using UnityEngine;

public class ArrowsInput : MonoBehaviour {

    float input;

    public float steeringSpeed = 1;
    public float RightSteering
    {
        get;
        set;
    }

    public float LeftSteering
    {
        get;
        set;
    }

    void Update()
    {
        var rawInput = RightSteering - LeftSteering;

        // With a steeringSpeed of 1 the input jumps straight to rawInput, and with 0 it never
        // moves; the rate does not follow frame time.
        input= Mathf.Lerp(input, rawInput, steeringSpeed);
    }

    public float GetInput()
    {
        return input;
    }
}
