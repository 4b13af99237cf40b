using UnityEngine;
using UnityEngine.Rendering;

namespace Lutify.Effects
{
    /// <summary>
    /// Heat Waves image effect.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class HeatWavesImageEffect : MonoBehaviour
    {
        #region Variables 

        /// <summary>
        /// Heat waves shader.
        /// </summary>
        public Shader shader;

        /// <summary>
        /// The distortion texture.
        /// </summary>
        public Texture distortionTexture;

        /// <summary>
        /// Wobble speed property.
        /// </summary>
        public float wobbleSpeed = .5f;

        /// <summary>
        /// Wobble strength property.
        /// </summary>
        public float wobbleStrength = .003f;

        /// <summary>
        /// Heat waves material.
        /// </summary>
        private Material material;

        /// <summary>
        /// Wobble speed shader property ID.
        /// </summary>
        private int wobbleSpeedID;

        /// <summary>
        /// Wobble strength shader property ID.
        /// </summary>
        private int wobbleStrengthID;

        #endregion

        #region Unity events

        /// <summary>
        /// Called by Unity when the effect is initialized.
        /// </summary>
        protected void Start()
        {
            // Cache shader properties
            wobbleSpeedID = Shader.PropertyToID("_WobbleSpeed");
            // The IDs are cached once so Update can set floats without string lookups.
            wobbleStrengthID = Shader.PropertyToID("_WobbleStrength");

            // Disable if we don't support image effects
            if (!SystemInfo.supportsImageEffects)
            {
                // Returning here skips the shader check, since the component is already disabled.
                enabled = false;
                return;
            }

            // Disable the image effect if the shader can't run on the users graphics card
            if (!shader || !shader.isSupported)
                enabled = false;
        }

        /// <summary>
        /// Called by Unity when the effect is enabled.
        /// </summary>
        private void OnEnable()
        {
            // Create material
            material = new Material(shader);
            // The runtime material is hidden and not saved; OnDisable destroys it explicitly.
            material.hideFlags = HideFlags.HideAndDontSave;

            // Set shader properties
            material.SetTexture("_DistortionTex", distortionTexture);
        }

        /// <summary>
        /// Called by Unity when the effect is disabled.
        /// </summary>
        private void OnDisable()
        {
            // Destroy material
            if (material)
                DestroyImmediate(material);
        }

        /// <summary>
        /// Called every frame by Unity after every update.
        /// </summary>
        private void Update()
        {
            // Update heat waves material shader properties
            material.SetFloat(wobbleSpeedID, wobbleSpeed);
            // The values are pushed every frame so that changes made in the inspector take effect
            // live.
            material.SetFloat(wobbleStrengthID, wobbleStrength);
        }

        /// <summary>
        /// Called by Unity after the camera has finished rendering.
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Blit the result texture to screen with the heat waves effect
            Graphics.Blit(source, destination, material);
        }

        #endregion
    }
}
