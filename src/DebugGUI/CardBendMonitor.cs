/*
 * Shows each assigned card variable as one row, from bottom to top, marking how each card is bent.
 * A bent card appears as a bracket coloured by whether its bend matches its Face flag, and an
 * unbent card appears as its position.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DebugGUI
{
	public class CardBendMonitor : BaseMonitor
	{
		[SerializeField]
		private string m_Title = "Card Bend";

		[SerializeField]
		private List<CardsVar> m_Vars = new List<CardsVar>();

		private readonly StringBuilder m_Text = new System.Text.StringBuilder();

		public override string Title {
			get { return m_Title; }
		}

		public override void Draw(DebugGUI.States guiState) {
			TitleRow(Title);
			// Variables that are null, or that hold no cards, produce no row.
			foreach (CardsVar cardsVar in m_Vars) {
				if (cardsVar != null && cardsVar.value != null && cardsVar.value.Count > 0) {
					m_Text.Clear();
					m_Text.Append(Highlight(cardsVar.name) + ": Bottom/Face[");
					for (int i = 0; i < cardsVar.value.Count; ++i) {
						var card = cardsVar.value[i, false];
						var bend = card.bend;
						switch (bend) {
							case Bend.BentBackwards:
								m_Text.Append((card.value & CardValue.Face) != 0 ? Success(" ( ") : Error(" ( "));
								break;
							case Bend.BentForwards:
								m_Text.Append((card.value & CardValue.Face) == 0 ? Success(" ) ") : Error(" ) "));
								break;
							default: {
									// Position counts down from the top. With 5 cards, i = 0 shows
									// "  5", padded to three characters so the row stays aligned.
									int pos = cardsVar.value.Count - i;
									m_Text.Append(Highlight(string.Format("{0,3}", pos)));
								}
								break;
						}
					}
					m_Text.Append("] Top/Back");
					LabelRow(m_Text.ToString());
				}
			}
		}
	}
}
