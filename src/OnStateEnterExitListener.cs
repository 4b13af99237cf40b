using UnityEngine;
using UnityEngine.Serialization;

public class OnStateEnterExitListener : StateMachineBehaviour
{
    [SerializeField] private string parameterName;
    
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateEnter(animator, stateInfo, layerIndex);
        
        // Sets the flag every time this state is entered, so animator logic can check whether the
        // state is currently active.
        animator.SetBool(parameterName, true);
	}

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateExit(animator, stateInfo, layerIndex);
        
        // Clears the flag on exit, so it stays true only while the state is active.
        animator.SetBool(parameterName, false);
	}
}
