/*
 * Shows a splash-bonus marker on a puzzle piece. Add plays the appear effect in a given color and
 * keeps that color. SetBonus writes the bonus to whichever labels are assigned. Remove plays the
 * disappear effect in the same color, waits for its length and then destroys the object.
 */
using UnityEngine;
using System.Collections;
using UI = UnityEngine.UI;

public class PuzzlePieceSplashBonus : MonoBehaviour
{
	public UILabel		m_BonusLabel = null;
	public UI.Text		m_Label = null;
	
	public PieceEffect  m_AddEffect;
	public PieceEffect  m_RemoveEffect;  
	
	private Color		m_color;
	
	void	OnEnable()
	{
		
	}

	void	OnDisable()
	{
	}

	void	Awake()
	{
	}
	
	public void			Add( Color color )
	{
		m_color = color;
		m_AddEffect.PlayGameObjectEffect( gameObject, m_color );
	}
	
	public void			SetBonus( int nBonus )
	{
		// The shown number is one more than the bonus, so a bonus of 0 shows "1", and a bonus of
		// -1 or lower leaves both labels empty.
		int nPlayerBonus = nBonus + 1;
		if( m_BonusLabel != null )
			m_BonusLabel.text = ( nPlayerBonus <= 0 ) ? string.Empty : nPlayerBonus.ToString();
		
		if( m_Label != null )
			m_Label.text = ( nPlayerBonus <= 0 ) ? string.Empty : nPlayerBonus.ToString();
	}
	
	public void			Remove()
	{
		StartCoroutine( crDestroy() );
	}
	
	IEnumerator			crDestroy()
	{
		m_RemoveEffect.PlayGameObjectEffect( gameObject, m_color );
		yield return new WaitForSeconds(m_RemoveEffect.animDuration);
		ZDestroy.Destroy(gameObject);
	}
}
