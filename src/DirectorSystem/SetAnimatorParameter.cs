/*
 * Sets one parameter on an animator held in a var, choosing the setter from the configured
 * parameter type, then stops. Only the value field matching parameterType is read.
 */
using System;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Set Animator Parameter")]
    class SetAnimatorParameter : Direction
    {
        [Serializable]
        class Data
        {
            [SerializeField] AnimatorVar animatorVar;
            [SerializeField] string parameterName;
            [SerializeField] AnimatorControllerParameterType parameterType;
            [SerializeField] float floatValue;
            [SerializeField] int intValue;
            [SerializeField] bool boolValue;
            [SerializeField] bool triggerValue;

            public void Apply()
            {
                Animator anim = animatorVar.value;
                // Returns without effect when the var holds no animator.
                if (anim == null)
                {
                    return;
                }

                switch (parameterType)
                {
                    case AnimatorControllerParameterType.Float:
                        anim.SetFloat(parameterName, floatValue);
                        break;
                    case AnimatorControllerParameterType.Int:
                        anim.SetInteger(parameterName, intValue);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        anim.SetBool(parameterName, boolValue);
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        // A true triggerValue fires the trigger; false resets it, clearing a
                        // trigger that was set but not yet consumed.
                        if (triggerValue){
                            anim.SetTrigger(parameterName);
                        }
                        else {
                            anim.ResetTrigger(parameterName);
                        }
                        break;
                    // Other parameter types leave the animator unchanged.
                    default:
                        break;
                }
            }
        }

        [SerializeField] Data data;

        public override void Start()
        {
            data.Apply();

            Stop();
        }
    }
}
