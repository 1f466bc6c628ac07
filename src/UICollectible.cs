/*
 * Shows one collectible objective with an icon and a label that counts up. Setup must run before
 * Start, because Start reads the collectible to set the checkbox, checkmark and icon.
 */
using UnityEngine;
using System.Linq;


	public class UICollectible : MonoBehaviour 
	{
		public GameObject m_CheckMark;
		public GameObject m_CheckBox;
		public Transform m_Icon;
		public Transform m_Icon3D;
		public UILabel m_Label;
		public GameObject m_CollectedPres;
		public float m_CountTimer = 0.3f;

		private Collectible m_cr;
		/// <summary>
		/// Starts at -1 so that the first count step shows 0/required without spawning the
		/// collected effect.
		/// </summary>
		private int m_Collected = -1;
		private bool m_ShowCheckBox; 
		private float m_fNextTime;

		public void Setup(Collectible cr, bool bShowCheckbox)
		{
			m_cr = cr;
			m_ShowCheckBox = bShowCheckbox;
		}
	
		void Start () 
		{
			UIGlobal.setActiveSafe(m_CheckBox, m_ShowCheckBox);
			UIGlobal.setActiveSafe(m_CheckMark, m_ShowCheckBox && m_cr.completed);
		
			GameObject iconPres = null;
		
			if(m_cr.isCustomer)
			{
				iconPres = Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_CustomerIcon;
			}
			else
			{
				GameObject piecePres = m_cr.requirement.m_Requirements[0].prefabList.FirstOrDefault();
				if(piecePres != null)
				{
					PuzzlePieceIcon piece =  piecePres.GetComponent<PuzzlePieceIcon>();
				
					if(piece != null)
					{
						iconPres = piece.m_IconPrefab;
						
						UIGameHUD.get.AddObjectiveTarget(m_Icon3D);
					}
				}
			}
		
			Prefabber.Build(iconPres, m_Icon, true, false);
		}
	
		void Update () 
		{
			// Counts up one step at most every m_CountTimer seconds until it reaches collected.
			// With collected 3 and a timer of 0.3, the label shows 0 at once, then 1, 2 and 3 at
			// 0.3 s intervals, spawning the effect three times.
			if(m_cr.collected > m_Collected && Time.time > m_fNextTime)
			{
				m_Collected++;
				m_fNextTime = Time.time+m_CountTimer;
			
				m_Label.text = string.Format("{0}/{1}", m_Collected, m_cr.required);
			
				if(m_Collected > 0)
				{
					Prefabber.Build(m_CollectedPres, transform, true, false);
				}
			}
		}
	}
