// Stand-in for the FrameCapturer library: an MP4 recording context that keeps its file path and
// settings and counts the frames and audio samples it is given. No encoder is present, so
// fcMP4OSIsSupported says false and no file is written.
using UnityEngine;

namespace UTJ.FrameCapturer
{
    public static class fcAPI
    {
        public enum fcPixelFormat
        {
            Unknown,
            RGBu8,
            RGBAu8
        }

        public struct fcMP4Config
        {
            public bool video;
            public bool audio;
            public int videoWidth;
            public int videoHeight;
            public int videoTargetFramerate;
            public int videoTargetBitrate;
            public int audioSampleRate;
            public int audioNumChannels;

            public static fcMP4Config default_value => new fcMP4Config
            {
                video = true,
                audio = true,
                videoTargetFramerate = 30,
                videoTargetBitrate = 1024000,
                audioSampleRate = 48000,
                audioNumChannels = 2
            };
        }

        public class fcMP4Context
        {
            public string path;
            public fcMP4Config config;
            public int videoFrames;
            public double lastFrameTime;
            public long audioSamples;
            public bool released;

            public void Release()
            {
                released = true;
            }
        }

        /// <summary>
        /// Always false in this stub, while the library reports whether the operating system's MP4
        /// encoder can be used.
        /// </summary>
        public static bool fcMP4OSIsSupported() => false;

        public static fcMP4Context fcMP4OSCreateContext(ref fcMP4Config conf, string path)
        {
            return new fcMP4Context { path = path, config = conf };
        }

        public static bool fcMP4AddVideoFramePixels(fcMP4Context ctx, byte[] pixels, fcPixelFormat fmt, double time)
        {
            if (ctx == null || ctx.released)
                return false;
            ctx.videoFrames++;
            ctx.lastFrameTime = time;
            return true;
        }

        public static bool fcMP4AddAudioSamples(fcMP4Context ctx, float[] samples, int numSamples)
        {
            if (ctx == null || ctx.released)
                return false;
            ctx.audioSamples += numSamples;
            return true;
        }

        /// <summary>
        /// Fixed at two here; the library derives the count from the engine's speaker mode.
        /// </summary>
        public static int fcGetNumAudioChannels() => 2;

        public static fcPixelFormat fcGetPixelFormat(TextureFormat format)
        {
            // Only three 8-bit formats are mapped here. The library also maps half and float
            // formats, which give Unknown in this stub.
            switch (format)
            {
                case TextureFormat.RGB24: return fcPixelFormat.RGBu8;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32: return fcPixelFormat.RGBAu8;
                default: return fcPixelFormat.Unknown;
            }
        }

        /// <summary>A quad covering the screen in clip space, as two triangles.</summary>
        public static Mesh CreateFullscreenQuad()
        {
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f) };
            mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
            return mesh;
        }
    }
}
