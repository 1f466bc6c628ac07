// Stand-in for the game engine (UnityEngine): WebCamDevice, WebCamTexture and UnityException, written from the game's callers.
#pragma warning disable 0649 // fields set from prefab files by reflection
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal string m_Name;
        internal bool m_FrontFacing;

        public string name { get { return m_Name; } }
        public bool isFrontFacing { get { return m_FrontFacing; } }
    }

    // The host has no camera: there are no devices, and a texture made for a name never gets a picture.
    public sealed class WebCamTexture : Texture
    {
        readonly string m_DeviceName;
        bool m_Playing;

        public WebCamTexture(string deviceName) { m_DeviceName = deviceName; }

        public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }
        public bool isPlaying { get { return m_Playing; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        public void Play() { m_Playing = Array.Exists(devices, d => d.name == m_DeviceName); }
        public void Stop() { m_Playing = false; }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
    }
}
