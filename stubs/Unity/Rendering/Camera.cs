// Stand-in for the Unity engine: Camera (Camera.main, projection between world and screen).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5.0f;
        public float fieldOfView = 60.0f;
        public Color backgroundColor = new Color(0.19f, 0.30f, 0.47f, 0.0f);

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in LiveComponents<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1.0f;

        /// <summary>Screen pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0.0f)
            {
                return new Vector3(0.0f, 0.0f, local.z);
            }
            float x = (local.x / (halfHeight * aspect) + 1.0f) * 0.5f * Screen.width;
            float y = (local.y / halfHeight + 1.0f) * 0.5f * Screen.height;
            return new Vector3(x, y, local.z);
        }

        /// <summary>The world point under a screen pixel, position.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            Vector3 local = new Vector3(
                (position.x / Screen.width * 2.0f - 1.0f) * halfHeight * aspect,
                (position.y / Screen.height * 2.0f - 1.0f) * halfHeight,
                position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Half the visible height at a distance in front of the camera.</summary>
        private float HalfHeightAt(float distance)
        {
            if (orthographic)
            {
                return orthographicSize;
            }
            return distance * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
