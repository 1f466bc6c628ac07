/*
 * At Start, sets the object's local Y scale to m_TimesOrthagraphicSize times the main camera's
 * orthographic size, then optionally moves it so that its bottom or top edge stays where it was.
 */
using UnityEngine;

public class ScaleYByOrthagraphicSize : MonoBehaviour {

	public float m_TimesOrthagraphicSize;
	public bool m_AnchorBottom;
	public bool m_AnchorTop;

	void Start ()
	{
		float fOrthagraphicSize = m_TimesOrthagraphicSize * Camera.main.orthographicSize;
		float fOldScale = transform.localScale.y;
		float fScaleDiff = fOrthagraphicSize / fOldScale;
		
        MeshRenderer mrThis = GetComponent< MeshRenderer >();
        float fOldBoundsExtents    = mrThis.bounds.extents.y;

        transform.localScale = new Vector3(transform.localScale.x, fOrthagraphicSize, transform.localScale.z);

        // Example: the world half-height goes from 2 to 1.5, so the diff is 0.5, and with the
        // bottom anchored the centre moves down 0.5, leaving the lower edge in place. Bottom wins
        // if both flags are set.
        float fBoundsExtentsDiff    = fOldBoundsExtents - mrThis.bounds.extents.y;
        if( m_AnchorBottom )
        {
            transform.position = new Vector3(transform.position.x, transform.position.y - fBoundsExtentsDiff, transform.position.z);
        }
        else if(m_AnchorTop)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y + fBoundsExtentsDiff, transform.position.z);
        }
	}
}
