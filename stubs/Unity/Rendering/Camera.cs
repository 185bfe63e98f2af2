// Stand-in for the Unity engine: Camera (Camera.main, its size and sky colour).

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5.0f;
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
    }
}
