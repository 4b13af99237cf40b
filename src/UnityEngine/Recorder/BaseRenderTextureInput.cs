/*
 * Base for recorder inputs that render into a RenderTexture; it holds the target texture and its
 * size, and releases the texture on disposal.
 */
using UnityEngine.Rendering;

namespace UnityEngine.Recorder
{
    public abstract class BaseRenderTextureInput : RecorderInput
    {
        public RenderTexture outputRT { get; set; }
        public int outputWidth { get; protected set; }
        public int outputHeight { get; protected set; }


        public void ReleaseBuffer()
        {
            if (outputRT != null)
            {
                // Unsets it as the active render target before release, so the global active
                // target does not point at a released texture.
                if (outputRT == RenderTexture.active)
                    RenderTexture.active = null;

                outputRT.Release();
                outputRT = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing) { ReleaseBuffer(); }
        }
    }
}
