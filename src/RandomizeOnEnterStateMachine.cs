/*
 * Picks a random integer animator parameter each time the animator enters this state machine.
 */
using UnityEngine;

public class RandomizeOnEnterStateMachine : StateMachineBehaviour {
    public string parameterName;
    public int optionCount;

    public override void OnStateMachineEnter (Animator animator, int stateMachinePathHash)
    {
        // Integer Random.Range excludes the max, so optionCount 3 yields 0, 1 or 2.
        animator.SetInteger(parameterName, UnityEngine.Random.Range(0, optionCount));
    }
}
