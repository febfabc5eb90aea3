using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled camera that draws the far side of a door into its own texture while the player stands
/// at that door.
/// </summary>
public class PortalCamera : MonoBehaviour
{
    public static List<Camera> allCameras = new List<Camera>();

    public Camera portalCamera;

    public void Init()
    {
        portalCamera = GetComponent<Camera>();
        portalCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
        // Off until a portal takes it from the pool.
        portalCamera.enabled = false;
    }

    public static void SetPortalCameraFOV(float fov)
    {
        for (int i = 0; i < allCameras.Count; i++)
        {
            allCameras[i].fieldOfView = fov;
        }
    }
}
