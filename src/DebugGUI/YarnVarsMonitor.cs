/*
 * Debug panel for the Yarn dialogue variables about revisiting a map location. Shown values come
 * from the dialogue variable library, and a row is drawn only when the library knows the variable
 * name. Toggling a row passes the opposite of the shown value to a Set method. That method writes
 * the matching BoolVar asset and, for replay, revisit and arrested, the map manager state at the
 * current location and visit number.
 */
using UnityEngine;

namespace DebugGUI
{
    public class YarnVarsMonitor : BaseMonitor
    {
        #region Editor

        [SerializeField]
        private DialogueVariableLibrary m_VarLibrary = null;

        [SerializeField]
        private MapLocationVar m_CurrentLocation = null;

        [SerializeField]
        private IntVar m_CurrentVisit = null;

        [SerializeField]
        private BoolVar m_Replay = null;

        [SerializeField]
        private BoolVar m_Revisit = null;

        [SerializeField]
        private BoolVar m_Reborn = null;

        #endregion

        #region BaseMonitor

        public override string Title => "Yarn Vars";

        public override bool IsExclusive => true;

        public override void Draw(DebugGUI.States guiState)
        {
            DrawRevisitVars();
        }

        #endregion

        /// <summary>
        /// Writes both the BoolVar and the replay flag stored for the current location and visit,
        /// so the two stay in step.
        /// </summary>
        private void SetReplay(bool value)
        {
            m_Replay.value = value;
            MapManager.Instance.State.SetReplay(m_CurrentLocation.value, m_CurrentVisit.value, value);
        }

        /// <summary>
        /// Sets ForceRevisit on the map state as well as the BoolVar.
        /// </summary>
        private void SetRevisit(bool value)
        {
            m_Revisit.value = value;
            MapManager.Instance.State.ForceRevisit = value;
        }

        private void SetReborn(bool value)
        {
            m_Reborn.value = value;
        }

        /// <summary>
        /// Has no BoolVar of its own: it reads the visit record, changes Arrested and writes the
        /// record back through SetVisitState.
        /// </summary>
        private void SetArrested(bool value)
        {
            var mapState = MapManager.Instance.State;
            var visitState = mapState.GetVisitState(m_CurrentLocation.value, m_CurrentVisit.value);
            visitState.Arrested = value;
            mapState.SetVisitState(m_CurrentLocation.value, m_CurrentVisit.value, visitState);
        }

        void DrawRevisitVars()
        {
            DrawYarnVarBool("$replay", value => SetReplay(value));
            DrawYarnVarBool("$revisit", value => SetRevisit(value));
            // Shown as a plain button; the press result is not used here.
            DrawYarnVarString("$revisitCount");
            DrawYarnVarBool("$reborn", value => SetReborn(value));
            DrawYarnVarBool("$arrested", value => SetArrested(value));
        }

        void DrawYarnVars()
        {
            foreach (var varName in m_VarLibrary.variables.VarNames)
            {
                DrawYarnVarString(varName);
            }
        }

        /// <summary>
        /// Returns whether the value button was pressed, and false when the library does not know
        /// the variable.
        /// </summary>
        bool DrawYarnVarString(string varName)
        {
            bool isPressed = false;

            if (m_VarLibrary.variables.TryGetValueFromKnownVariables(varName, out var value))
            {
                BeginRow();

                LabelText($"{Bold(varName)}: ", width: 200);
                isPressed = Button(value.AsString, width: 100);

                EndRow();
            }

            return isPressed;
        }

        /// <summary>
        /// Draws nothing when the library does not know the variable.
        /// </summary>
        bool DrawYarnVarBool(string varName, System.Action<bool> handler)
        {
            bool isPressed = false;

            if (m_VarLibrary.variables.TryGetValueFromKnownVariables(varName, out var value))
            {
                BeginRow();

                LabelText($"{Bold(varName)}: ", width: 200);
                ToggleButton(value.AsString, value.AsBool, width: 100, () =>
                {
                    // Passes the opposite of the value shown this frame to the handler.
                    handler(!value.AsBool);
                });

                EndRow();
            }

            return isPressed;
        }
    }
}
