/*
 * ScriptableObject asset holding the list of controller mappings plus default, inactive and simple
 * animator controllers as separate fields.
 */
using UnityEngine;
using System.Collections.Generic;
using AI;

public class ControllerMappings : ScriptableObject {
	public List<ControllerMapping> m_ControllerMappings;
    public RuntimeAnimatorController m_DefaultController;
    public RuntimeAnimatorController m_InactiveController;
    public RuntimeAnimatorController m_SimpleController;
}
