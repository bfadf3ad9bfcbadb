/*
 * Mirrors the camera's image by scaling the projection captured at Start along invertVector before
 * each cull.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraInverter : MonoBehaviour
{
    public Vector3 invertVector = new Vector3(-1, 1, 1);
    Matrix4x4 baseMat;
    private Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
        baseMat = cam.projectionMatrix;
    }

    void OnPreCull()
    {
        cam.ResetWorldToCameraMatrix();
        cam.ResetProjectionMatrix();
        cam.projectionMatrix = baseMat * Matrix4x4.Scale(invertVector);
    }

    void OnPreRender()
    {
        // A mirrored projection reverses triangle winding, so without this front faces would be
        // culled; OnPostRender restores it.
        GL.invertCulling = true;
    }

    void OnPostRender()
    {
        GL.invertCulling = false;
    }
}
