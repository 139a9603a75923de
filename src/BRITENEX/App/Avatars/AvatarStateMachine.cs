/*
 * On each entry into the animator state it is attached to, writes a random Index from 0 to 8 and a
 * random Speed from 0.1 to 0.7 into the Animator.
 */
using UnityEngine;

namespace BRITENEX.App.Avatars
{
    public class AvatarStateMachine : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            int index = Random.Range(0, 9);
            float speed = Random.Range(0.1f, 0.7f);

            animator.SetInteger("Index", index);
            animator.SetFloat("Speed", speed);
        }
    }
}
