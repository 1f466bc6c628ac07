// randomize the value of an animator parameter on a set interval
//  If we need to slow or speed animations in game, use animation speed float instead since the timing of the changing random parameter cannot be controled.

using UnityEngine;
using System.Collections;

public class RandomizeAnimatorParameter : MonoBehaviour
{
    public Animator m_Animator;

    public string m_Parameter = "Random";
    public float m_UpdateInterval = 1f;

    void OnEnable()
    {
        // Unity stops coroutines when the object is disabled, so this is restarted each time it is
        // enabled.
        StartCoroutine(crRandomValueUpdater());
    }

    System.Collections.IEnumerator crRandomValueUpdater()
    {
        while(true)
        {
            if(m_Animator != null && m_Animator.runtimeAnimatorController != null)
            {
                // The float Range overload includes both ends, so 0 and 1 are both possible.
                m_Animator.SetFloat(m_Parameter, UnityEngine.Random.Range(0f ,1f));
            }
            yield return new WaitForSeconds(m_UpdateInterval);
        }
    }
}
