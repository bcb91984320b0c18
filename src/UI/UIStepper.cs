/*
 * Integer picker that steps through 0 to m_Count - 1, driven by its two buttons, left and right
 * navigation, and submit. Every change goes through Set, which wraps or clamps the value, and then
 * Sync. Sync refreshes the label and enables each button only when that step is possible and the
 * stepper itself is interactable. Button listeners live from Start to OnDestroy, and navigation
 * handlers only while the stepper is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fentafen.Audio;
using Fentafen.Localisation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UIStepper : UIComponent,
        ISubmitHandler
    {
        [Header("Components")]
        [SerializeField]
        private UIClickable m_DecrementButton;
        [SerializeField]
        private UIClickable m_IncrementButton;
        [SerializeField]
        private LocalisedText m_LocalisedValueLabel;
        [SerializeField]
        private TMPro.TMP_Text m_ValueLabel;

        [Header("Settings")]
        [SerializeField]
        private int m_Value;
        [SerializeField]
        private int m_Count = 1;
        [SerializeField]
        private bool m_Wrap = false;

        [SerializeField]
        private List<string> m_ValueLabels;

        [SerializeField]
        private bool m_ChangeOnSubmit = true;

        [Header("Sfx")]
        [SerializeField]
        private SoundEffect m_IncrementSfx;
        [SerializeField]
        private SoundEffect m_DecrementSfx;

        /// <summary>
        /// Starts with an empty handler so Set can invoke it without a null check.
        /// </summary>
        public event Action<UIStepper, int> ValueChanged = (a, b) => { };

        protected void Start()
        {
            IsInteractableChanged?.AddListener(IsInteractable_Changed);
            m_IncrementButton.Ref()?.Clicked.AddListener(IncrementButton_Clicked);
            m_DecrementButton.Ref()?.Clicked.AddListener(DecrementButton_Clicked);
        }

        protected void OnEnable()
        {
            // Navigation handlers are attached here rather than in Start so arrows only change the
            // value while the stepper is enabled; Sync brings the label and buttons up to date on
            // each enable.
            if (Navigable != null)
            {
                Navigable.LeftNavigated += Navigable_LeftNavigated;
                Navigable.RightNavigated += Navigable_RightNavigated;
            }

            Sync();
        }

        protected void OnDisable()
        {
            if (Navigable != null)
            {
                Navigable.LeftNavigated -= Navigable_LeftNavigated;
                Navigable.RightNavigated -= Navigable_RightNavigated;
            }
        }

        protected void OnDestroy()
        {
            IsInteractableChanged?.RemoveListener(IsInteractable_Changed);
            m_IncrementButton.Ref()?.Clicked.RemoveListener(IncrementButton_Clicked);
            m_DecrementButton.Ref()?.Clicked.RemoveListener(DecrementButton_Clicked);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit prefers stepping up. Without wrapping, a stepper at its last value steps down
            // instead; for example, count 3 and value 2 gives 1.
            if (m_ChangeOnSubmit)
            {
                if (CanIncrement)
                {
                    Increment();
                }
                else if (CanDecrement)
                {
                    Decrement();
                }
            }
        }

        public int Value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public int MaxValue
        {
            // Returns the number of values, not the highest one, which is m_Count - 1.
            get { return m_Count; }
            // Re-applying the current value clamps or wraps it into the new range; the buttons are
            // refreshed even when the value stays.
            set
            {
                if (m_Count != value)
                {
                    m_Count = value;
                    Set(m_Value);
                    Sync();
                }
            }
        }

        public IEnumerable<string> ValueLabels
        {
            get { return m_ValueLabels; }
            set
            {
                // The list is refilled in place, so it must already exist; the getter hands out
                // this same live list.
                m_ValueLabels.Clear();
                m_ValueLabels.AddRange(value);
                Sync();
            }
        }

        public bool CanWrap
        {
            get { return m_Wrap; }
            set
            {
                if (m_Wrap != value)
                {
                    m_Wrap = value;
                    Sync();
                }
            }
        }

        public bool CanIncrement
        {
            // With wrapping, both directions are always possible.
            get { return m_Wrap || (m_Value < (m_Count - 1)); }
        }

        public bool CanDecrement
        {
            get { return m_Wrap || (m_Value > 0); }
        }

        /// <summary>
        /// Values that wrap or clamp to the current one are ignored entirely, including the event.
        /// </summary>
        public void Set(int value, bool raiseEvent = true)
        {
            // m_Count must be positive when wrapping, or these loops never finish. Example with
            // m_Count 5: -1 becomes 4 and 7 becomes 2; without wrapping, they clamp to 0 and 4.
            if (m_Wrap)
            {
                while (value < 0) { value += m_Count; }
                while (value >= m_Count) { value -= m_Count; }
            }
            else
            {
                value = Mathf.Clamp(value, 0, m_Count - 1);
            }

            if (m_Value != value)
            {
                m_Value = value;
                Sync();

                // With raiseEvent false the display is still updated; only the listeners are
                // skipped.
                if (raiseEvent)
                {
                    ValueChanged(this, value);
                }
            }
        }

        public int Decrement()
        {
            if (CanDecrement)
            {
                // The sound plays whenever a step is allowed, even if Set then finds nothing
                // changed. The return value is the value after the step; for example, wrapping
                // with m_Count 5 takes 0 to 4.
                m_DecrementSfx.Ref()?.Play();
                Set(m_Value - 1);
            }
            return m_Value;
        }

        public int Increment()
        {
            if (CanIncrement)
            {
                m_IncrementSfx.Ref()?.Play();
                Set(m_Value + 1);
            }
            return m_Value;
        }

        private void IsInteractable_Changed()
        {
            Sync();
        }

        private void IncrementButton_Clicked()
        {
            Increment();
        }

        private void DecrementButton_Clicked()
        {
            Decrement();
        }

        private void Navigable_LeftNavigated(UINavigable.NavigationResult result)
        {
            // Left navigation steps down and right navigation steps up, whatever the navigation
            // result.
            Decrement();
        }

        private void Navigable_RightNavigated(UINavigable.NavigationResult result)
        {
            Increment();
        }

        private void Sync()
        {
            // ElementAtOrDefault returns null past the end of the list, so values without a label
            // show their number.
            string value = m_ValueLabels.ElementAtOrDefault(m_Value) ?? m_Value.ToString();
            // The localised label takes priority; the plain text label is only written when no
            // localised one is set.
            if (m_LocalisedValueLabel != null)
            {
                m_LocalisedValueLabel.SetText(value);
            }
            else if (m_ValueLabel != null)
            {
                m_ValueLabel.SetText(value);
            }

            bool isInteractable = IsInteractable;
            InteractableHelper.SetInteractable(m_DecrementButton, CanDecrement && isInteractable);
            InteractableHelper.SetInteractable(m_IncrementButton, CanIncrement && isInteractable);
        }
    }
}
