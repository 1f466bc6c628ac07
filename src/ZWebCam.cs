using UnityEngine;

/// <summary>
/// The device camera used for photo heads: the front camera if there is one. Texture starts it on
/// first use; Stop ends it.
/// </summary>
public static class ZWebCam
{
	private static WebCamTexture ms_Texture;
	private static int ms_nDevice = -1;

	public static int NumDevices { get { return WebCamTexture.devices.Length; } }

	public static WebCamDevice GetDevice(int nIndex)
	{
		return WebCamTexture.devices[nIndex];
	}

	static int ChooseDevice()
	{
		WebCamDevice[] aDevices = WebCamTexture.devices;
		for (int i = 0; i < aDevices.Length; i++)
		{
			if (aDevices[i].isFrontFacing)
				return i;
		}
		return aDevices.Length > 0 ? 0 : -1;
	}

	/// <summary>
	/// The running camera picture; null when the device has no camera.
	/// </summary>
	public static WebCamTexture Texture
	{
		get
		{
			if (ms_Texture == null)
			{
				ms_nDevice = ChooseDevice();
				if (ms_nDevice < 0)
					return null;
				ms_Texture = new WebCamTexture(GetDevice(ms_nDevice).name);
			}
			if (!ms_Texture.isPlaying)
				ms_Texture.Play();
			return ms_Texture;
		}
	}

	public static void Stop()
	{
		if (ms_Texture != null)
			ms_Texture.Stop();
	}

	public static int Width { get { return Texture != null ? Texture.width : 0; } }
	public static int Height { get { return Texture != null ? Texture.height : 0; } }
	public static int RotationAngle { get { return Texture != null ? Texture.videoRotationAngle : 0; } }
	public static bool IsFrontFacing { get { return Texture != null && GetDevice(ms_nDevice).isFrontFacing; } }

	/// <summary>
	/// The picture comes upside down (some Android cameras).
	/// </summary>
	public static bool IsFlipped { get { return Texture != null && Texture.videoVerticallyMirrored; } }
}
