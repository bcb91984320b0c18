/*
 * Shows a configured list of game variables in the debug GUI, each with a control suited to its
 * type. Sync reads every variable as text and caches that text with the time it last changed, and
 * it makes the panel visible when a value differs from the cache. Draw shows only variables that
 * have a cache entry: all of them when the GUI state is All, or otherwise just those changed
 * within Timeout. Bool, int, float and suit variables get buttons that write the variable
 * directly, actor and table variables are read-only labels, and any other type shows its cached
 * text.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UI;
using UnityEngine;

namespace DebugGUI
{
    public class VarsMonitor : BaseMinimalMonitor
    {
        /// <summary>
        /// Cached display text for one variable and the time that text last changed.
        /// </summary>
        struct VarInfo
        {
            public DateTime LastChanged;
            public string Text;
        }

        #region Editor

        [SerializeField]
        private string m_Title = "Vars";

        [SerializeField]
        private List<GenericVar> m_Vars = new List<GenericVar>();

        #endregion

        #region State

        /// <summary>
        /// Keyed by variable asset; an entry appears only once Sync has read the variable, so Draw
        /// skips any variable not yet synced.
        /// </summary>
        private readonly Dictionary<GenericVar, VarInfo> m_Output = new Dictionary<GenericVar, VarInfo>();
        /// <summary>
        /// Reused builder for the card summary text.
        /// </summary>
        private readonly StringBuilder m_Text = new StringBuilder();

        #endregion

        #region Unity Lifecycle

        protected override void OnEnable()
        {
            base.OnEnable();

            // Drops the cache so the next Sync compares against empty entries and records fresh
            // change times.
            m_Output.Clear();
        }

        #endregion

        #region BaseMonitor

        public override string Title => m_Title;

        public override void Sync(DebugGUI.States guiState)
        {
            // Used Cached values to determine visibility.
            foreach (var v in m_Vars)
            {
                if (v != null)
                {
                    var value = GetValue(v);
                    // A missing entry leaves info as the default struct with null Text, so any
                    // non-null reading counts as a change.
                    m_Output.TryGetValue(v, out var info);
                    if (info.Text != value)
                    {
                        info.LastChanged = DateTime.Now;
                        info.Text = value;
                        m_Output[v] = info;

                        // Called once for each changed variable, not once per pass.
                        MakeVisible();
                    }
                }
            }
        }

        public override void Draw(DebugGUI.States guiState)
        {
            void DrawBoolVar(BoolVar boolVar)
            {
                bool isOn = boolVar.value;
                // The click writes the opposite of the value read while drawing.
                ToggleButton(isOn ? "On" : "Off", isOn, width: 100, () =>
                {
                    boolVar.value = !isOn;
                });
            }

            void DrawIntVar(IntVar intVar, VarInfo info)
            {
                Button("-", width: 40, null, () =>
                {
                    intVar.value--;
                });
                // Shows the cached text, so after a click the number can lag until the next Sync.
                LabelText(info.Text);
                Button("+", width: 40, null, () =>
                {
                    intVar.value++;
                });
            }

            void DrawFloatVar(FloatVar floatVar)
            {
                // Changes the value by 0.01 each time the button repeats while held; the label
                // reads the live value, not the cache.
                RepeatButton("-", width: 40, () =>
                {
                    floatVar.value -= 0.01f;
                });
                LabelText($"{floatVar.value:F}");
                RepeatButton("+", width: 40, () =>
                {
                    floatVar.value += 0.01f;
                });
            }

            void DrawActorVar(ActorVar actorVar)
            {
                LabelText(actorVar.value != null ? Success(actorVar.value.name) : Error("[None]"));
            }

            void DrawTableDataVar(TableDataVar tableDataVar)
            {
                if (tableDataVar.value != null)
                {
                    // Lists each talker's character name, joined by " | ".
                    var value = tableDataVar.value.TalkerEnumerable.Select(t => t.characterName);
                    LabelText(string.Join(" | ", value));
                }
                else
                {
                    LabelText(Error("[None]"));
                }
            }

            TitleRow(Title);

            foreach (var v in m_Vars)
            {
                if (v != null && m_Output.TryGetValue(v, out var info))
                {
                    // For example, if Timeout were five seconds, a variable changed three seconds
                    // ago is drawn, and one changed six seconds ago is hidden unless the state is
                    // All.
                    if (guiState == DebugGUI.States.All || info.LastChanged + Timeout >= DateTime.Now)
                    {
                        BeginRow();

                        LabelText($"{Highlight(v.name)}: ");

                        // Types with no case fall back to the cached text from Sync.
                        switch (v)
                        {
                            case BoolVar boolVar: DrawBoolVar(boolVar); break;
                            case IntVar intVar: DrawIntVar(intVar, info); break;
                            case FloatVar floatVar: DrawFloatVar(floatVar); break;
                            case ActorVar actorVar: DrawActorVar(actorVar); break;
                            case TableDataVar tableDataVar: DrawTableDataVar(tableDataVar); break;
                            case SuitVar suitVar: DrawSuitVar(suitVar); break;
                            default: Text(info.Text); break;
                        }

                        EndRow();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Card variables get a summary of the count, highest suits, marked and painted counts, or
        /// an Unbound error when no cards are bound. Other variables format their direct value,
        /// which gives an empty string when Ref or the value is null.
        /// </summary>
        private string GetValue(GenericVar v)
        {
            if (v is CardsVar cardsVar)
            {
                var cards = cardsVar.value;
                if (cards != null)
                {
                    m_Text.Clear();
                    m_Text.Append($"{cards.Count} cards");
                    {
                        m_Text.Append($" | Highest: {cards.GetHighestSuits()} | Marked: {cards.markedCount} | Painted: {cards.paintedCount}");
                    }
                    return m_Text.ToString();
                }
                else
                {
                    return Error("Unbound");
                }
            }
            else
            {
                return $"{v.Ref()?._directValueAccess}";
            }
        }

        /// <summary>
        /// Each suit button flips only its own flag in the Suit bit set, while None and All replace
        /// the whole value.
        /// </summary>
        void DrawSuitVar(SuitVar suitVar)
        {
            var suits = suitVar.value;

            // None and All are exact comparisons, so a partial mix of suits lights neither button.
            bool isNone = suits == Suit.None;
            bool isHearts = suits.HasFlag(Suit.Hearts);
            bool isSpades = suits.HasFlag(Suit.Spades);
            bool isDiamonds = suits.HasFlag(Suit.Diamonds);
            bool isClubs = suits.HasFlag(Suit.Clubs);
            bool isAll = suits == Suit.All;

            ToggleButton("None", isNone, null, () =>
            {
                suitVar.value = Suit.None;
            });
            ToggleButton("Hearts", isHearts, null, () =>
            {
                ToggleSuit(suitVar, Suit.Hearts, !isHearts);
            });
            ToggleButton("Spades", isSpades, null, () =>
            {
                ToggleSuit(suitVar, Suit.Spades, !isSpades);
            });
            ToggleButton("Diamonds", isDiamonds, null, () =>
            {
                ToggleSuit(suitVar, Suit.Diamonds, !isDiamonds);
            });
            ToggleButton("Clubs", isClubs, null, () =>
            {
                ToggleSuit(suitVar, Suit.Clubs, !isClubs);
            });
            ToggleButton("All", isAll, null, () =>
            {
                suitVar.value = Suit.All;
            });
        }

        /// <summary>
        /// Sets the flag with OR or clears it with AND NOT, leaving the other suit bits alone; e.g.
        /// clearing Spades from Hearts|Spades leaves Hearts.
        /// </summary>
        private static void ToggleSuit(SuitVar suitVar, Suit suit, bool isEnabled)
        {
            if (isEnabled)
            {
                suitVar.value |= suit;
            }
            else
            {
                suitVar.value &= ~suit;
            }
        }
    }
}
