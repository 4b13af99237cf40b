/*
 * Records the main camera's image to an MP4 file through the FrameCapturer API, and adds an
 * AudioRecorder beside the audio listener to capture sound. start locks game time to the target
 * frame rate, attaches a command buffer that copies the finished frame into an even-sized scratch
 * texture, and opens the encoder context. OnPostRender then reads that texture back and adds it
 * with a timestamp taken from the frame counter. stop releases the context and restores the timing
 * settings, and it also runs on destroy. A start while recording, or a stop while idle, returns at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class VideoRecorder : MonoBehaviour
{
    public bool recording { get; private set; }


    private UnityEngine.Rendering.CommandBuffer m_cb;
    private RenderTexture m_scratchBuffer;
    private Mesh m_quad;
    private Material m_matCopy;
    private double m_initialTime;
    private float m_prevMaximumDeltaTime;

    public UTJ.FrameCapturer.fcAPI.fcMP4Context m_ctx { get; private set; }

    public UTJ.FrameCapturer.fcAPI.fcMP4Config m_config { get; private set; }

    public void start(UTJ.FrameCapturer.fcAPI.fcMP4Config m_config)
    {
        if (recording)
        {
            return;
        }
        recording = true;
        Directory.CreateDirectory(FilePaths.getFolderPath("Recording"));

        // set time
        Time.captureFramerate = (int) m_config.videoTargetFramerate;
        // The old maximumDeltaTime is saved so stop can restore it.
        m_prevMaximumDeltaTime = Time.maximumDeltaTime;
        Time.maximumDeltaTime = 1f / m_config.videoTargetFramerate;

        // The command buffer, scratch texture, quad and material are built once and reused, so the
        // camera size at the first start fixes the frame size of every recording.
        if (m_cb == null)
        {
            int _TmpFrameBuffer = Shader.PropertyToID("_TmpFrameBuffer");
            m_cb = new UnityEngine.Rendering.CommandBuffer();
            m_cb.name = "MovieRecorder: copy frame buffer";

            int width = Camera.main.pixelWidth;
            int height = Camera.main.pixelHeight;
            // frame size must be mod 2
            width = (width + 1) & ~1;
            height = (height + 1) & ~1;

            m_scratchBuffer = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            m_scratchBuffer.wrapMode = TextureWrapMode.Repeat;
            m_scratchBuffer.Create();
            m_quad = UTJ.FrameCapturer.fcAPI.CreateFullscreenQuad();
            m_matCopy = new Material(Shader.Find("Hidden/Recorder/Inputs/CBRenderTexture/CopyFB"));

            // Sizes of -1 take the camera's pixel size; the current target is copied to a
            // temporary texture, then drawn onto the scratch texture with the copy material.
            m_cb.GetTemporaryRT(_TmpFrameBuffer, -1, -1, 0, FilterMode.Bilinear);
            m_cb.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.CurrentActive, _TmpFrameBuffer);

            m_cb.SetRenderTarget(m_scratchBuffer);
            m_cb.DrawMesh(m_quad, Matrix4x4.identity, m_matCopy, 0, 0);

            m_cb.ReleaseTemporaryRT(_TmpFrameBuffer);
        }


        // AfterEverything runs the copy once the camera has finished all of its rendering.
        Camera.main.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterEverything, m_cb);

        m_initialTime = Time.time;
        
        string filePath = FilePaths.getFolderPath("Recording") + string.Format("/{2}_{0}x{1}.mp4", m_scratchBuffer.width, m_scratchBuffer.height, System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        m_config.videoWidth = m_scratchBuffer.width;
        m_config.videoHeight = m_scratchBuffer.height;
        // For 1920x1080 at 30 fps: (8.4637 + 1.16) * (0.625 + 0.5) * 1e6 gives 10826632, and times
        // 4 that is about 43.3 million.
        m_config.videoTargetBitrate = (int) ((m_scratchBuffer.width * m_scratchBuffer.height / 1000.0 / 245.0 + 1.16) * (m_config.videoTargetFramerate / 48.0 + 0.5) * 1000000) * 4;

        m_ctx = UTJ.FrameCapturer.fcAPI.fcMP4OSCreateContext(ref m_config, filePath);

        // The filled-in config is stored so OnPostRender can use its frame rate for timestamps.
        this.m_config = m_config;

        // record sound
        audioRecorder = Camera.main.gameObject.GetComponentInChildren<AudioListener>().gameObject.AddComponent<AudioRecorder>();
        audioRecorder.setVideoRecorder(this);

        if (!UTJ.FrameCapturer.fcAPI.fcMP4OSIsSupported())
        {
            Debug.LogError("MP4 capture not supported!");
        }
    }

    private AudioRecorder audioRecorder;

    public void stop()
    {
        if (!recording)
        {
            return;
        }
        recording = false;
        m_ctx.Release();


        Camera.main.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterEverything, m_cb);

        Destroy(audioRecorder);

        // A captureFramerate of zero returns time to real-time steps, and resetting the counter
        // makes the next recording's timestamps start at zero.
        Time.captureFramerate = 0;
        Time.maximumDeltaTime = m_prevMaximumDeltaTime;
        capturedFrame = 0;
    }

    /// <summary>
    /// This is game time, which advances one video frame per rendered frame while recording.
    /// </summary>
    public double getCaptureDuration()
    {
        return Time.time - m_initialTime;
    }
    void OnDestroy()
    {
        stop();
    }



    private int capturedFrame;
    /// <summary>
    /// As a coroutine, this waits for the end of the frame so the command buffer copy has run
    /// before the scratch texture is read.
    /// </summary>
    IEnumerator OnPostRender()
    {
        if (recording)
        {
            yield return new WaitForEndOfFrame();
            // Recording may have stopped during the wait, after the context was released.
            if (!recording)
            {
                yield break;
            }
            // A new texture is created and destroyed every frame; its linear flag follows the
            // project's color space.
            Texture2D t = new Texture2D(m_scratchBuffer.width, m_scratchBuffer.height, TextureFormat.RGB24, false, QualitySettings.activeColorSpace == ColorSpace.Linear);
            RenderTexture.active = m_scratchBuffer;
            t.ReadPixels(new Rect(0, 0, t.width, t.height), 0, 0, false);
            t.Apply();
            UTJ.FrameCapturer.fcAPI.fcPixelFormat fmt = UTJ.FrameCapturer.fcAPI.fcGetPixelFormat(t.format);
            // Timestamps come from the frame count, not from real time; at 30 fps, frame 45 is
            // stamped at 1.5 s.
            double time = (1d / m_config.videoTargetFramerate) * capturedFrame;

            UTJ.FrameCapturer.fcAPI.fcMP4AddVideoFramePixels(m_ctx, t.GetRawTextureData(), fmt, time);
            capturedFrame++;
            Destroy(t);
        }
    }
}
