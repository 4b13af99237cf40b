// Stand-in for the standard image effects: camera components that would filter the rendered frame.
// Nothing is rendered here, so they keep their settings and create their materials from shaders.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources()
        {
            return isSupported;
        }

        protected bool CheckSupport(bool needDepth)
        {
            return isSupported;
        }

        /// <summary>Gives the material made for the shader, reusing the given one when it already uses it.</summary>
        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null)
                return null;
            if (m2Create != null && m2Create.shader == s)
                return m2Create;
            return new Material(s);
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }
    }

    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;

        Material m_Material;

        protected Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material(shader);
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material)
                DestroyImmediate(m_Material);
        }
    }

    public class BlurOptimized : PostEffectsBase
    {
        public float blurSize = 3f;
    }

    public class ColorCorrectionCurves : PostEffectsBase
    {
    }
}
