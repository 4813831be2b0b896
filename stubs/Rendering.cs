// A stand-in for the Unity engine, written for this project; not Unity's code.
// Cameras, lights, renderers, materials, meshes, particles and gizmos: they hold their values and
// draw nothing.

using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Values are only stored and read back. Camera.main scans every live object that Host lists,
    /// and Renderer keeps its own material copy and property floats.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // The first enabled camera on an active object tagged "MainCamera", else the first camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Host.AllObjects())
                {
                    if (go.m_Destroyed)
                    {
                        continue;
                    }
                    foreach (Component c in go.m_Components)
                    {
                        if (!(c is Camera camera) || camera.m_Destroyed)
                        {
                            continue;
                        }
                        if (camera.enabled && go.activeInHierarchy && go.CompareTag("MainCamera"))
                        {
                            return camera;
                        }
                        // This fallback is the stub's own: Unity gives null when no enabled camera
                        // on an active object is tagged MainCamera.
                        if (first == null)
                        {
                            first = camera;
                        }
                    }
                }
                return first;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;
    }

    public class Material : Object
    {
        // Unity's materials are made from a shader; the stand-in has none, so a plain constructor.
        public Material()
        {
        }

        /// <summary>
        /// Copies only the name, where Unity's copy constructor also takes the shader and every
        /// property.
        /// </summary>
        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
            }
        }
    }

    public class Mesh : Object
    {
        public Mesh()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public MaterialPropertyBlock()
        {
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_Floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        private readonly Dictionary<string, float> m_PropertyFloats = new Dictionary<string, float>();
        private Material m_Material;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        // As Unity: the first use makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Material == null && sharedMaterial != null)
                {
                    // The copy keeps the shared material's name, where Unity appends "
                    // (Instance)".
                    m_Material = new Material(sharedMaterial);
                    sharedMaterial = m_Material;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                sharedMaterial = value;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_Floats.Clear();
            foreach (KeyValuePair<string, float> pair in m_PropertyFloats)
            {
                properties.m_Floats[pair.Key] = pair.Value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyFloats.Clear();
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<string, float> pair in properties.m_Floats)
            {
                m_PropertyFloats[pair.Key] = pair.Value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public static class RenderSettings
    {
        private static readonly Color s_DefaultAmbient = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientLight { get; set; } = s_DefaultAmbient;

        internal static void ResetState()
        {
            ambientLight = s_DefaultAmbient;
        }
    }

    public sealed class ParticleSystem : Component
    {
        private MinMaxCurve m_RateOverTime = 10f;
        private bool m_Playing;

        public bool isPlaying => m_Playing;

        // A view on this particle system, as Unity's modules are: setting through a copy writes here.
        public EmissionModule emission => new EmissionModule(this);

        public void Play()
        {
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public MinMaxCurve rateOverTime
            {
                get => m_ParticleSystem.m_RateOverTime;
                set => m_ParticleSystem.m_RateOverTime = value;
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    // Editor drawing: never called by the stand-in; these only keep what is set.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        internal static void ResetState()
        {
            color = Color.white;
            matrix = Matrix4x4.identity;
        }
    }
}
