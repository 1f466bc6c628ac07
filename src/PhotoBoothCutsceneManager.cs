/*
 * Holds inspector-set fields for a photo booth cutscene and defines no behavior of its own.
 */
using UnityEngine;

public class PhotoBoothCutsceneManager : MonoBehaviour
{
    private bool m_FacebookFriendChosen = false;
    public float m_PausedParticlePlaybackSpeed = 0f;
    public AnimationScore m_AnimationScore;
}
