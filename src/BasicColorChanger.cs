/*
 * Sets the emission colour on this object's renderer material.
 */
using UnityEngine;

public class BasicColorChanger : MonoBehaviour
{
    public void SetEmissionColor(Color color)
    {
        GetComponent<Renderer>().material.SetColor("_EmissionColor", color);
    }
}
