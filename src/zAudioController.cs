using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// The game's sound: effects and music by name, played through MasterAudio. Effect and music
/// volumes are percentages (0 silences the channel). A delayed sound starts when its delay has run
/// out (checked each frame through ZProcessor).
/// </summary>
public static class zAudioController
{
	/// <summary>
	/// A sound that was asked to play.
	/// </summary>
	public class zAudioItem
	{
		public string name { get; private set; }
		public bool isMusic { get; private set; }
		public float volume { get; private set; }
		public float rate { get; private set; }
		public bool isStopped { get; private set; }
		internal float m_fStartTime;
		internal bool m_bStarted;

		internal zAudioItem(string sName, float fVolume, float fStartTime, bool bMusic)
		{
			name = sName;
			volume = fVolume;
			rate = 1f;
			m_fStartTime = fStartTime;
			isMusic = bMusic;
		}

		/// <summary>
		/// Playback speed (and so pitch); 1 is normal.
		/// </summary>
		public void SetRate(float fRate)
		{
			rate = fRate;
		}

		/// <summary>
		/// Stops the sound; bKeep leaves it listed as playing (a fade the caller finishes).
		/// </summary>
		public void Stop(float fFadeTime, bool bKeep)
		{
			if (isStopped)
				return;
			isStopped = true;
			if (m_bStarted)
				MasterAudio.StopAllOfSound(name);
			if (!bKeep)
				ms_Items.Remove(this);
		}

		internal void Start()
		{
			m_bStarted = true;
			float fChannel = (isMusic ? ms_fMusicVolume : ms_fSfxVolume) / 100f;
			if (fChannel > 0f)
				MasterAudio.PlaySound(name, volume * fChannel);
		}
	}

	private static List<zAudioItem> ms_Items = new List<zAudioItem>();
	private static zAudioItem ms_Music;
	private static float ms_fSfxVolume = 100f;
	private static float ms_fMusicVolume = 100f;
	private static bool ms_bRegistered;

	public static zAudioItem Play(string sName, float fVolume = 1f, float fDelay = 0f, float fStartOffset = 0f)
	{
		return Add(new zAudioItem(sName, fVolume, Time.realtimeSinceStartup + Mathf.Max(0f, fDelay), false));
	}

	/// <summary>
	/// Starts a music track in place of the one playing.
	/// </summary>
	public static zAudioItem PlayMusic(string sName, float fVolume = 1f, float fDelay = 0f, float fStartOffset = 0f)
	{
		StopMusic(0f);
		ms_Music = Add(new zAudioItem(sName, fVolume, Time.realtimeSinceStartup + Mathf.Max(0f, fDelay), true));
		return ms_Music;
	}

	static zAudioItem Add(zAudioItem oItem)
	{
		ms_Items.Add(oItem);
		if (oItem.m_fStartTime <= Time.realtimeSinceStartup)
			oItem.Start();
		else if (!ms_bRegistered)
		{
			ms_bRegistered = true;
			ZProcessor.Register(Process);
		}
		return oItem;
	}

	/// <summary>
	/// Starts delayed sounds whose time has come.
	/// </summary>
	static void Process()
	{
		float fNow = Time.realtimeSinceStartup;
		foreach (zAudioItem oItem in ms_Items.ToArray())
		{
			if (!oItem.m_bStarted && !oItem.isStopped && oItem.m_fStartTime <= fNow)
				oItem.Start();
		}
	}

	public static void Stop(string sName, float fFadeTime)
	{
		foreach (zAudioItem oItem in ms_Items.ToArray())
		{
			if (oItem.name == sName)
				oItem.Stop(fFadeTime, false);
		}
		MasterAudio.StopAllOfSound(sName);
	}

	public static void StopMusic(float fFadeTime)
	{
		if (ms_Music != null)
			ms_Music.Stop(fFadeTime, false);
		ms_Music = null;
	}

	public static bool IsPlaying(string sName)
	{
		return MasterAudio.IsSoundGroupPlaying(sName);
	}

	/// <summary>
	/// Pauses the sounds playing now, in place; sounds started afterwards play.
	/// </summary>
	public static void PauseAll()
	{
		MasterAudio.PauseEverything();
	}

	public static void UnpauseAll()
	{
		MasterAudio.UnpauseEverything();
	}

	/// <summary>
	/// Stops every effect, keeping the music.
	/// </summary>
	public static void StopSFXAndDestroy()
	{
		foreach (zAudioItem oItem in ms_Items.ToArray())
		{
			if (!oItem.isMusic)
				oItem.Stop(0f, false);
		}
	}

	public static void StopAllAndDestroy()
	{
		StopSFXAndDestroy();
		StopMusic(0f);
	}

	public static float GetAudioSFXVolume() { return ms_fSfxVolume; }
	public static float GetAudioMusicVolume() { return ms_fMusicVolume; }

	public static void SetAudioSFXVolume(float fVolume)
	{
		ms_fSfxVolume = Mathf.Clamp(fVolume, 0f, 100f);
		MasterAudio.MasterVolumeLevel = ms_fSfxVolume / 100f;
	}

	/// <summary>
	/// 0 stops the music; raising it again restarts the last track.
	/// </summary>
	public static void SetAudioMusicVolume(float fVolume)
	{
		ms_fMusicVolume = Mathf.Clamp(fVolume, 0f, 100f);
		MasterAudio.PlaylistMasterVolume = ms_fMusicVolume / 100f;
		if (ms_Music != null && ms_Music.m_bStarted)
		{
			MasterAudio.StopAllOfSound(ms_Music.name);
			if (ms_fMusicVolume > 0f)
				ms_Music.Start();
		}
	}
}
