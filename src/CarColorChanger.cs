using UnityEngine;

/// <summary>
/// Paints a parked car of a level.
/// </summary>
public class CarColorChanger : MonoBehaviour
{
    public void SetColor(Color color)
    {
        GetComponent<Renderer>().material.color = color;
    }
}
