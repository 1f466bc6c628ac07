/*
 * Serializable pairing of an animator controller with a list of actor parameter states.
 */
using UnityEngine;
using System.Collections.Generic;
using AI;

[System.Serializable]
public class ControllerMapping
{
    public RuntimeAnimatorController m_Controller;
    public List<Actor.eParams> m_States;
}
