/*
 * Forwards the audio passing through this object's filter chain into the MP4 capture context of an
 * assigned video recorder, but only while it records with audio enabled; setVideoRecorder must be
 * called first.
 */
using UnityEngine;
using UTJ.FrameCapturer;

public class AudioRecorder : MonoBehaviour
{
    private VideoRecorder videoRecorder;

    public void setVideoRecorder(VideoRecorder videoRecorder)
    {
        this.videoRecorder = videoRecorder;
    }

    void OnAudioFilterRead(float[] samples, int channels)
    {
        if (!videoRecorder.recording)
            return;
        if (!videoRecorder.m_config.audio)
            return;

        fcAPI.fcMP4AddAudioSamples(videoRecorder.m_ctx, samples, samples.Length);
    }
}
