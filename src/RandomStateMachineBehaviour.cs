/*
 * Whenever an animator state is entered, puts a random integer into a named animator parameter.
 */
using System;
using UnityEngine;

public class RandomStateMachineBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // Max is exclusive, so a count of 3 yields 0, 1 or 2.
        animator.SetInteger(this.parameterName, UnityEngine.Random.Range(0, this.randomStatesCount));
    }

    [SerializeField]
    private string parameterName;

    [SerializeField]
    private int randomStatesCount;
}
