/*
 * Caches the required Animator so other scripts can set the integer parameter named by
 * animationTag and fire triggers by name.
 */
namespace RALNEDEX
{
    using UnityEngine;
    [RequireComponent(typeof(Animator))]
    public class AnimatorController : MonoBehaviour
    {
        private Animator animator;
        public string animationTag = "stage";

        /// <summary>
        /// Calls to SetStage or InvokeTrigger before Awake has run would find no cached Animator.
        /// </summary>
        void Awake()
        {
            this.animator = this.GetComponent<Animator>();
        }

        public void SetStage(int number)
        {
            this.animator.SetInteger(this.animationTag, number);
        }

        public void InvokeTrigger(string name)
        {
            // The name is hashed again on every call.
            this.animator.SetTrigger(Animator.StringToHash(name));
        }
    }
}
