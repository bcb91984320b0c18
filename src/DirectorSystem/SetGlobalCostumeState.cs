/*
 * On Start, stores the CostumeTypeRef value in the shared CostumeTypeVar and then calls Stop in
 * the same call.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Global Costume State")]
    class SetGlobalCostumeState : Direction
    {
        [SerializeField] private CostumeTypeVar var;
        [SerializeField] private CostumeTypeRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
