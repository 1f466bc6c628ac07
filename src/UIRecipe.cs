/*
 * Toggles a recipe entry's child objects from three flags: the lock shows when the entry is
 * disabled, the icon only when it is enabled and not completed, and completion chooses the normal
 * or dim background.
 */
using UnityEngine;

public class UIRecipe : MonoBehaviour {

   public GameObject m_Lock			= null;
   public GameObject m_Completed 	= null;
   public GameObject m_CompletedPres = null;
   public GameObject m_Background 	= null;
   public GameObject m_DimBackground = null;
   public GameObject m_Icon 		= null;

   public void Setup ( bool bEnabled, bool bCompleted, bool bCompletedPres )
   {
      UIGlobal.setActiveSafe ( m_Lock, !bEnabled );
      UIGlobal.setActiveSafe ( m_Completed, bCompleted );
      UIGlobal.setActiveSafe ( m_CompletedPres, bCompletedPres );
      UIGlobal.setActiveSafe ( m_Background, bCompleted );
      UIGlobal.setActiveSafe ( m_DimBackground, !bCompleted );
      UIGlobal.setActiveSafe ( m_Icon, bEnabled && !bCompleted );
   }
	
}
