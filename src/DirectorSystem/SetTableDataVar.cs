/*
 * On Start, stores a newly built TableData, made from the referenced data's seats, in the
 * TableDataVar, so the variable never holds the Ref's own instance; then calls Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Table Data")]
    class SetTableDataVar : Direction
    {
        [SerializeField] private TableDataVar var;
        [SerializeField] private TableDataRef value;

        public override void Start()
        {
            var.value = new TableData(value.value.seats);
            Stop();
        }
    }
}
