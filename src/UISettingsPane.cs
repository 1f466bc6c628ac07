using UnityEngine;

/// <summary>
/// The settings pane: its buttons "toggle music" and "toggle sfx" switch the music and sound
/// settings ("EnableMusic" and "EnableSfx" in LocalSaveData, on by default) and raise
/// ToggleMusicEvent and ToggleSfxEvent; the on/off objects show the current settings.
/// </summary>
public class UISettingsPane : MonoBehaviour
{
	public GameObject m_BackgroundDim;
	public GameObject m_MusicOn;
	public GameObject m_MusicOff;
	public GameObject m_SfxOn;
	public GameObject m_SfxOff;

	private ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
		Refresh();
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
		case "toggle music":
			LocalSaveData.setBool("EnableMusic", !LocalSaveData.getBool("EnableMusic", true));
			ZEventSystem.Raise(new ToggleMusicEvent());
			Refresh();
			break;
		case "toggle sfx":
			LocalSaveData.setBool("EnableSfx", !LocalSaveData.getBool("EnableSfx", true));
			ZEventSystem.Raise(new ToggleSfxEvent());
			Refresh();
			break;
		}
	}

	private void Refresh()
	{
		bool bMusic = LocalSaveData.getBool("EnableMusic", true);
		bool bSfx = LocalSaveData.getBool("EnableSfx", true);
		UIGlobal.setActiveSafe(m_MusicOn, bMusic);
		UIGlobal.setActiveSafe(m_MusicOff, !bMusic);
		UIGlobal.setActiveSafe(m_SfxOn, bSfx);
		UIGlobal.setActiveSafe(m_SfxOff, !bSfx);
	}
}
