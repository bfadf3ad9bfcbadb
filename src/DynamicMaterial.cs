/*
 * Ties a renderer's material to this component's enabled state, showing activeMaterial while
 * enabled and defaultMaterial while disabled.
 */
using UnityEngine;

public class DynamicMaterial : MonoBehaviour
{
    public Renderer meshRenderer;
    [Space]
    public Material activeMaterial;
    public Material defaultMaterial;

    void OnEnable()
    {
        if (meshRenderer) meshRenderer.material = activeMaterial;
    }

    void OnDisable()
    {
        if (meshRenderer) meshRenderer.material = defaultMaterial;
    }

    public void SwitchEnableState()
    {
        // Unity's OnEnable and OnDisable callbacks do the actual swap.
        enabled = !enabled;
    }
}
