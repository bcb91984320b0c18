/*
 * Shows the input manager's state: whether gameplay input is blocked, the active control scheme
 * with buttons to switch it, any exclusive action maps, and every gameplay and misc action whose
 * map has a nonzero reference count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DebugGUI
{
    public class InputActionsMonitor : BaseMinimalMonitor
    {
        public override string Title => "Input Actions";

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);

            var manager = InputManager.Instance;
            if (manager != null)
            {
                DrawState(manager);
                DrawExclusives(manager.ExclusiveActionMaps);
                DrawActionMap(manager.GameplayInputActions);
                DrawActionMap(manager.MiscInputActions);
            }
            else
            {
                LabelRow(Error("No input manager"));
            }
        }

        private void DrawState(InputManager manager)
        {
            BeginRow();
            LabelText(manager.IsBlockingGameplayInput ? "Blocking" : "Not blocking");
            LabelText("|");
            LabelText(manager.ActiveScheme.ToString());
            LabelText("|");
            Button("Mouse", onPress: () => { ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard); });
            Button("Gamepad", onPress: () => { ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad); });
            Button("Mobile", onPress: () => { ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Mobile); });
            EndRow();
        }

        private void DrawExclusives(IEnumerable<InputActionMap> actionMaps)
        {
            // The exclusives row is drawn only when at least one map is listed.
            if (actionMaps.Any())
            {
                BeginRow();
                LabelText("Exclusives:");
                foreach (var actionMap in actionMaps)
                {
                    LabelText(actionMap.name);
                }
                EndRow();
            }
        }

        private void DrawActionMap(IInputActionCollection actions)
        {
            var manager = InputManager.Instance;

            foreach (var action in actions)
            {
                // Actions whose map has no references are skipped.
                var refCount = manager.GetRefCount(action.actionMap);
                if (refCount > 0)
                {
                    var text = $"{action.actionMap.name}/{action.name}";
                    // Green marks an enabled action and red a disabled one, and the count follows,
                    // as in "UI/Submit: 2".
                    text = action.enabled ? Colour(text, Color.green) : Colour(text, Color.red);
                    text = $"{text}: {refCount}";

                    LabelRow(text);
                }
            }
        
        }
    }
}
