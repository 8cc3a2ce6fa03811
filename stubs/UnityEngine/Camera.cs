/* Stand-in for Unity's Camera (main, allCameras, onPreCull, clip planes, clear flags, field of
 * view, ScreenPointToRay through a perspective projection of Host.ScreenWidth × ScreenHeight),
 * Light, and the RenderSettings and QualitySettings statics with Unity's defaults. */
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox, Color }
    public enum RenderingPath { Forward }
    public enum LightType { Directional, Point }
    public enum LightShadows { None, Soft }
    public enum FogMode { Linear, Exponential, ExponentialSquared }
    public enum ShadowQuality { Disable, All }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Called for each enabled camera every frame, just before it would cull.</summary>
        public static CameraCallback onPreCull;

        static readonly List<Camera> cameras = new List<Camera>();

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }
        public RenderingPath actualRenderingPath => RenderingPath.Forward;

        internal override void OnAttached() => cameras.Add(this);
        internal override void OnRemoved() => cameras.Remove(this);

        /// <summary>The first enabled camera, active in the hierarchy, whose object is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in cameras)
                    if (c.en && c.go.hierActive && c.go.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in cameras) if (c.en && c.go.hierActive) list.Add(c);
                return list.ToArray();
            }
        }

        /// <summary>
        /// The ray from the near plane through a screen pixel (origin bottom left): the camera
        /// looks down its +Z, fieldOfView is vertical and the aspect is the host screen's.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = Host.ScreenWidth, h = Host.ScreenHeight;
            float ty = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * w / h;
            Vector3 local = new Vector3((pos.x / w * 2f - 1f) * tx, (pos.y / h * 2f - 1f) * ty, 1f);
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * (local * nearClipPlane), r * local);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public Texture cookie { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);

        /// <summary>Another name for the sky colour, as in Unity.</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static int pixelLightCount { get; set; } = 4;
        public static int shadowCascades { get; set; } = 4;
    }
}
