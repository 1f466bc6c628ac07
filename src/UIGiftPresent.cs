/*
 * Gift popup component. Setup fills its labels, layout and display prefab from a GiftParameters,
 * and GetState gives the state machine its starting state: locked, collectible or collecting. The
 * UI action steps and the back button call CloseClicked, CollectStarted or Finished, which forward
 * to the parameters object. Description labels stay hidden until an animator event named
 * GiftRevealed shows them, and the component listens for animator and UI message events only while
 * it is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( GiftCollect_UIStates ) )]
public class UIGiftPresent : GiftCollect_UIStatesInitializer {
	public GameObject m_CloseButton;
	public UILabel m_Title;
	public List<UILabel> m_PreCollectMessage;
	public List<UILabel> m_Description;
	public UILabel m_Subtitle;
	public GameObject m_StarsGroup;
	public UILabel m_StarsLabel;
	public GameObject m_SubtitleGroup;
	public Transform m_SubtitleGroupChestParent;
	public GameObject m_NoSubtitleGroup;
	public Transform m_NoSubtitleGroupChestParent;
	public Transform m_Chest;
	public GameObject m_DisplayParent;

	private GiftParameters m_Parameters;
	private UIPurchaseContentsListItem m_DisplayPrefabInstance;

	public void Setup( GiftParameters parameters )
	{
		m_Parameters = parameters;

		m_CloseButton.SetActive( m_Parameters.m_CloseButton );

		m_Title.text = m_Parameters.m_Title;

		// fill in all the messages that can appear before the present can be opened
		if ( parameters.m_PreCollectMessage != null && parameters.m_PreCollectMessage != string.Empty ) {
			foreach ( UILabel label in m_PreCollectMessage ) {
				UIGlobal.setLabelTextSafe( label, m_Parameters.m_PreCollectMessage );
			}
		}
		else {
			foreach ( UILabel label in m_PreCollectMessage ) {
				UIGlobal.setLabelTextSafe( label, string.Empty );
			}
		}

		// The localized description is a format string that gets the quantity as {0}: a text of
		// "Get {0} coins" with quantity 5 becomes "Get 5 coins".
		string messageText = string.Format( Localization.Get( m_Parameters.m_Description ), parameters.m_Quantity );
		foreach (UILabel label in m_Description) {
			UIGlobal.setLabelTextSafe (label, messageText);
			// Hidden here; OnAnimatorEvent shows them when the gift is revealed.
			UIGlobal.setActiveSafe (label, false);
		}

		UIGlobal.setActiveSafe( m_SubtitleGroup, parameters.m_SubtitleLayout );
		UIGlobal.setActiveSafe( m_Subtitle, parameters.m_SubtitleLayout );
		UIGlobal.setLabelTextSafe( m_Subtitle, parameters.m_SubtitleText );
		UIGlobal.setActiveSafe( m_NoSubtitleGroup, !parameters.m_SubtitleLayout );
		if (m_Chest != null) {
			// The chest moves under the chest parent of whichever group matches the layout.
			m_Chest.SetParent (!parameters.m_SubtitleLayout ? m_NoSubtitleGroupChestParent : m_SubtitleGroupChestParent);
		}

		m_StarsGroup.SetActive( parameters.m_ShowStarProgress );
		// m_LevelData is treated as 1-based, so level data 3 passes 2 to the star count, shown as
		// a count over the stars required, e.g. "14/20"; the label is filled even when the stars
		// group is hidden.
		m_StarsLabel.text = Game.Get.GetChapterStarCount( parameters.m_LevelData - 1 ) + "/" + parameters.m_StarsRequired;

		m_DisplayPrefabInstance = Prefabber.Build( Resources.Load( m_Parameters.m_DisplayPrefab ) as GameObject, m_DisplayParent.transform, true, false ).GetComponent<UIPurchaseContentsListItem>();
		m_DisplayPrefabInstance.Setup( parameters.m_Quantity );
	}

	public override GiftCollect GetState()
	{
		if (m_Parameters.m_IsLocked) {
			return GiftCollect.locked;
		}

		// An unlocked gift starts collectible when a click is required, and otherwise goes
		// straight to collecting.
		return m_Parameters.m_RequireClickToOpen ? GiftCollect.collectible : GiftCollect.collecting;
	}

	/// <summary>
	/// Reports a close without collecting the gift, then ends the waiting crShow.
	/// </summary>
	public void CloseClicked()
	{
		m_Parameters.Closed();
		m_Parameters.Finished();
	}

	public void CollectStarted()
	{
		m_Parameters.Collected();
	}

	public void Finished()
	{
		m_Parameters.Finished();
	}

	//gift ui animation event to trigger description text on reveal
	void OnEnable() 
	{
		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
		ZEventSystem.AddListener<UIMessageEvent>( OnUIMessageEvent );
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
		ZEventSystem.RemoveListener<UIMessageEvent>( OnUIMessageEvent );
	}
	
	private void OnAnimatorEvent(AnimatorEvent e)
	{	
		switch ( e.animatorEvent ) {
		case "GiftRevealed":
			foreach (UILabel le in m_Description) {
				UIGlobal.setActiveSafe (le, true);
			}
			break;
		}
	}
	
	void OnUIMessageEvent( UIMessageEvent e )
	{
		// The back button moves the popup forward by state: locked closes it, collectible moves on
		// to collecting, and collecting finishes it; other states are ignored.
		if ( e.buttonZ.m_ClickCommand == "backbutton" ) 
		{
			GiftCollect_UIStates states = GetComponent<GiftCollect_UIStates>();
			GiftCollect state = states.m_CurrentState;

			switch ( state )
			{
			case GiftCollect.locked:
				CloseClicked();
				break;
			case GiftCollect.collectible:
				states.GetCoroutineRunner().StartCoroutine( states.SwitchToState( GiftCollect.collecting ) );
				break;
			case GiftCollect.collecting:
				Finished();
				break;
			}
		}
	}
}
