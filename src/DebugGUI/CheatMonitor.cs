/*
 * Draws a cheat panel of rows that toggle auto-skip, force mini-game results, adjust suspicion and
 * change both money values through the serialized variables. Each row is skipped when its
 * reference is not assigned.
 */
using UnityEngine;

namespace DebugGUI
{
	public class CheatMonitor : BaseMonitor
	{
		[SerializeField]
		private IntVar m_Money;

		[SerializeField]
		private IntVar m_OpponentMoney;

		[SerializeField]
		private BoolVar m_AutoSkipToStrategy;

		[SerializeField]
		private BoolVar m_AutoWin;

		[SerializeField]
		private BoolVar m_AutoLose;

		[SerializeField]
		private SuspicionSystem m_SuspicionSystem;

		[SerializeField]
		private BoolVar m_LockSuspicion;

		public override string Title {
			get { return "Cheats"; }
		}

		/// <summary>
		/// Marks this monitor as exclusive to the Owner, unlike the base default.
		/// </summary>
		public override bool IsExclusive {
			get { return true; }
		}

		/// <summary>
		/// Sets the order the rows appear in, from top to bottom.
		/// </summary>
		public override void Draw(DebugGUI.States guiState) {
			TitleRow(Title);
			DrawSkipToStrategy();
			DrawWinLose();
			DrawSuspicion();
			DrawMoney();
			DrawOpponentMoney();
		}

		/// <summary>
		/// The row needs both variables. The ToggleButton return values are ignored, and state
		/// changes go through SetWinLoseCaught so that Win and Lose are never both set here.
		/// </summary>
		private void DrawWinLose() {
			if (m_AutoWin != null && m_AutoLose != null) {
				BeginRow();
				// Pressing Win sets win to the opposite of its current value and always clears
				// lose. From both off, Win gives win = true and lose = false, and pressing Lose
				// next gives win = false and lose = true.
				ToggleButton("Win", m_AutoWin.value, 128, () => SetWinLoseCaught(!m_AutoWin.value, false));
				ToggleButton("Lose", m_AutoLose.value, 128, () => SetWinLoseCaught(false, !m_AutoLose.value));
				LabelText("|  MiniGames: " + Highlight(GetWinLoseText()));
				EndRow();
			}
		}

		private void DrawSkipToStrategy() {
			if (m_AutoSkipToStrategy != null) {
				BeginRow();
				ToggleButton("Auto-Skip To Strategy", m_AutoSkipToStrategy.value, 256, delegate() {
					m_AutoSkipToStrategy.value = !m_AutoSkipToStrategy.value;
				});
				LabelText(m_AutoSkipToStrategy.value ? "|  Skip where available" : "|  Don't skip");
				EndRow();
			}
		}

		private void DrawSuspicion() {
			if (m_SuspicionSystem != null) {
				BeginRow();
				// Suspicion changes go through the system's debug methods, not a direct write, and
				// the value is shown to two decimals.
				Button("-", 128, null, delegate() {
					m_SuspicionSystem.DebugDecrease();
				});
				Button("+", 128, null, delegate() {
					m_SuspicionSystem.DebugIncrease();
				});
				LabelText("|  Suspicion: " + Highlight(string.Format("{0:0.00}", m_SuspicionSystem.Suspicion)));
				// The Lock toggle is optional within the row. It appears only when its variable is
				// assigned.
				if (m_LockSuspicion != null) {
					ToggleButton("Lock", m_LockSuspicion.value, 90, delegate() {
						m_LockSuspicion.value = !m_LockSuspicion.value;
					});
				}
				EndRow();
			}
		}

		/// <summary>
		/// The four 63-pixel buttons change money by -100, -10, +10 and +100.
		/// </summary>
		private void DrawMoney() {
			if (m_Money != null) {
				BeginRow();
				Button("--", 63, null, delegate() {
					m_Money.value -= 100;
				});
				Button("-", 63, null, delegate() {
					m_Money.value -= 10;
				});
				Button("+", 63, null, delegate() {
					m_Money.value += 10;
				});
				Button("++", 63, null, delegate() {
					m_Money.value += 100;
				});
				LabelText("|  Money: " + Highlight(string.Format("{0}", m_Money.value)));
				EndRow();
			}
		}

		/// <summary>
		/// Every button changes opponent money by 20, down for the two minus buttons and up for the
		/// two plus buttons.
		/// </summary>
		private void DrawOpponentMoney() {
			if (m_OpponentMoney != null) {
				BeginRow();
				Button("--", 63, null, delegate() {
					m_OpponentMoney.value -= 20;
				});
				Button("-", 63, null, delegate() {
					m_OpponentMoney.value -= 20;
				});
				Button("+", 63, null, delegate() {
					m_OpponentMoney.value += 20;
				});
				Button("++", 63, null, delegate() {
					m_OpponentMoney.value += 20;
				});
				LabelText("|  Opponent Money: " + Highlight(string.Format("{0}", m_OpponentMoney.value)));
				EndRow();
			}
		}

		private void SetWinLoseCaught(bool win, bool lose) {
			if (m_AutoWin != null) {
				m_AutoWin.value = win;
			}
			if (m_AutoLose != null) {
				m_AutoLose.value = lose;
			}
		}

		/// <summary>
		/// Win takes precedence over Lose. The ?? false makes a null result read as not set, so a
		/// missing variable shows "Normal".
		/// </summary>
		private string GetWinLoseText() {
			if (ObjectExtensions.Ref(m_AutoWin)?.value ?? false) {
				return "Win";
			} else if (ObjectExtensions.Ref(m_AutoLose)?.value ?? false) {
				return "Lose";
			} else {
				return "Normal";
			}
		}
	}
}
