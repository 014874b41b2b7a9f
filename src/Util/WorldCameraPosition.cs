using UnityEngine;

namespace LyricSpeaker.Util
{
    /// <summary>
    /// Places its camera where the z=0 plane fills the view 1080 units high (one unit a pixel of a
    /// 1920x1080 screen), for the camera's current field of view. Nothing adds it; the script
    /// camera calls it when present.
    /// </summary>
    public class WorldCameraPosition : MonoBehaviour
    {
        public void UpdateCamera()
        {
            var fov = GetComponent<Camera>().fieldOfView;
            transform.localPosition = new Vector3(0, 0, -540f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad));
            transform.localRotation = Quaternion.identity;
        }
    }
}
