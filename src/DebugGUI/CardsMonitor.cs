/*
 * Shows a one-line summary for each assigned card variable: card count, suit statistics, and
 * marked and painted counts. When the GUI state is All, it also lists the cards themselves. Null
 * or empty variables are skipped.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DebugGUI
{
	public class CardsMonitor : BaseMonitor
	{
		[SerializeField]
		private string m_Title = "Cards";
		[SerializeField]
		private List<CardsVar> m_Vars = new List<CardsVar>();

		private readonly StringBuilder m_Text = new System.Text.StringBuilder();

		public override string Title {
			get { return m_Title; }
		}

		public override void Draw(DebugGUI.States guiState) {
			TitleRow(Title);
			foreach (CardsVar cardsVar in m_Vars) {
				if (cardsVar != null && cardsVar.value != null && cardsVar.value.Count > 0) {
					m_Text.Clear();
					m_Text.Append(string.Format("{0}: {1} cards", Highlight(cardsVar.name), cardsVar.value.Count));
					// Suit statistics are shown only for a partial deck, meaning fewer than
					// Cards.c_cardsInDeck cards.
					if (cardsVar.value.Count > 0 && cardsVar.value.Count < Cards.c_cardsInDeck) {
						var highest = cardsVar.value.GetHighestSuits();
						var common = cardsVar.value.GetMostCommonSuits();
						m_Text.Append(" | Highest: " + Highlight(highest.ToString()));
						m_Text.Append(" | Common: " + Highlight(common.ToString()));
					}
					// The marked and painted counts appear only when they are non-zero, to keep
					// the line short.
					if (cardsVar.value.markedCount > 0) {
						int markedCount = cardsVar.value.markedCount;
						m_Text.Append(" | Marked: " + Highlight(markedCount.ToString()));
					}
					if (cardsVar.value.paintedCount > 0) {
						int paintedCount = cardsVar.value.paintedCount;
						m_Text.Append(" | Painted: " + Highlight(paintedCount.ToString()));
					}
					// The card list is added only in the All state. Up to 10 cards are listed in
					// full and joined by " / ". A larger pile shows only the card read with the
					// [0, true] index.
					if (guiState == DebugGUI.States.All) {
						if (cardsVar.value.Count == 0) {
							m_Text.Append(" | " + Error("No cards"));
						} else if (cardsVar.value.Count <= 10) {
							m_Text.Append(" | Cards: ");
							for (int i = 0; i < cardsVar.value.Count; ++i) {
								var card = cardsVar.value[i, false];
								if (i > 0)
									m_Text.Append(" / ");
								m_Text.Append(Colour(card.ToString(), Color.cyan));
							}
						} else {
							m_Text.Append(" | Top card: " + Colour(cardsVar.value[0, true].ToString(), Color.cyan));
						}
					}
					LabelRow(m_Text.ToString());
				}
			}
		}
	}
}
