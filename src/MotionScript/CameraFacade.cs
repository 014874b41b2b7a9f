/*
 * Camera wrapper for motion scripts: Start lets an attached WorldCameraPosition place the camera,
 * records that pose for Reset, and adds a disabled Invert image effect that Inverted switches. Fov
 * and Aspect forward to _camera.
 */
using UnityEngine;
using LyricSpeaker.Util;
using UnityStandardAssets.ImageEffects;

namespace LyricSpeaker.MotionScript
{
    public class CameraFacade : TransformFacade
    {
        private Vector3 _initialPosition;
        private Quaternion _initialRotation;
        private Invert _invert;
        public Camera _camera;
        public CameraFacade()
        {
        }

        public bool Inverted {
            get { return _invert.enabled; }
            set { _invert.enabled = value; }
        }

        public float Fov {
            get { return _camera.fieldOfView; }
            set { _camera.fieldOfView = value; }
        }
        public float Aspect {
            get { return _camera.aspect; }
        }
        
        void Start () {
            var wcp = GetComponent<WorldCameraPosition>();
            if(wcp != null) wcp.UpdateCamera();
            _initialPosition = transform.position;
            _initialRotation = transform.rotation;
            // Inverted reads and writes this component, so it works only after Start.
            _invert = gameObject.AddComponent<Invert>();
            _invert.enabled = false;
        }

        public void Reset() {
            transform.position = _initialPosition;
            transform.rotation = _initialRotation;
        }
    }
}
