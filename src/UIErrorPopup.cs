/*
 * ShowError opens the popup as a modal dialog, pushes it on the popup stack and fills in the
 * localized texts; it returns null if the prefab or UIGlobal is missing. Enabled popups register
 * in a static list, which IsAnyErrorPopupActive reads.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A popup telling the player that something went wrong (ShowError). Its button sends "ok",
/// which closes it.
/// </summary>
public class UIErrorPopup : MonoBehaviour
{
	public class PopupData
	{
		public string m_Title = "#Error_Title";
		public string m_Message;
	}

	public const string PREFAB_PATH = "UI/ErrorPopup";

	public UILabel m_Title;
	public UILabel m_Message;

	private static List<UIErrorPopup> ms_Active = new List<UIErrorPopup>();
	private ZEventBank m_EventBank;

	public static bool IsAnyErrorPopupActive()
	{
		// Destroyed popups compare equal to null, so they are pruned before counting.
		ms_Active.RemoveAll(p => p == null);
		return ms_Active.Count > 0;
	}

	public static UIErrorPopup ShowError(PopupData data)
	{
		GameObject prefab = Prefabber.LoadGameObject(PREFAB_PATH);
		if (prefab == null || UIGlobal.instance == null)
			return null;
		GameObject go = UIGlobal.instance.showModalDialog(prefab);
		UIGlobal.instance.pushPopup(go);
		UIErrorPopup popup = go.GetComponent<UIErrorPopup>();
		if (popup != null)
		{
			UIGlobal.setLabelTextSafe(popup.m_Title, Localization.Get(data.m_Title));
			UIGlobal.setLabelTextSafe(popup.m_Message, Localization.Get(data.m_Message));
		}
		return popup;
	}

	void OnEnable()
	{
		ms_Active.Add(this);
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		ms_Active.Remove(this);
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		// Only an "ok" from a button inside this popup counts, so each of several popups closes
		// just itself.
		if (e.buttonZ.m_ClickCommand != "ok" || !e.buttonZ.transform.IsChildOf(transform))
			return;
		// A popup on top is popped; otherwise it is removed from the modal dialogs.
		if (UIGlobal.instance.topPopup() == gameObject)
			UIGlobal.instance.popPopup();
		else
			UIGlobal.instance.removeModalDialog(gameObject);
	}
}
