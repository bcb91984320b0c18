/*
 * Shows each assigned card variable as one row, from bottom to top, marking every daubed card with
 * R or B. Any of the four corner marks of a colour counts the same, and the colour of the letter
 * shows whether the daub is right.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DebugGUI
{
	public class CardDaubMonitor : BaseMonitor
	{
		[SerializeField]
		private string m_Title = "Card Daub";

		[SerializeField]
		private List<CardsVar> m_Vars = new List<CardsVar>();

		private readonly StringBuilder m_Text = new StringBuilder();

		public override string Title {
			get { return m_Title; }
		}

		public override void Draw(DebugGUI.States guiState) {
			TitleRow(Title);
			foreach (CardsVar cardsVar in m_Vars) {
				if (cardsVar != null && cardsVar.value != null && cardsVar.value.Count > 0) {
					m_Text.Clear();
					m_Text.Append(Highlight(cardsVar.name) + ": Bottom [");
					for (int i = 0; i < cardsVar.value.Count; ++i) {
						var card = cardsVar.value[i, false];
						var daub = card.DaubMark;
						switch (daub) {
							// Green means daubed correctly, yellow means the card did want a daub
							// of this colour but is not yet correct, and red means the card did
							// not want it.
							case Daub.RedBottomRight:
							case Daub.RedBottomLeft:
							case Daub.RedTopRight:
							case Daub.RedTopLeft:
								m_Text.Append(card.isDaubedCorrectly ? Success(" R ") : card.wantsRedDaub ? Warning(" R ") : Error(" R "));
								break;
							case Daub.BlackBottomRight:
							case Daub.BlackBottomLeft:
							case Daub.BlackTopRight:
							case Daub.BlackTopLeft:
								m_Text.Append(card.isDaubedCorrectly ? Success(" B ") : card.wantsBlackDaub ? Warning(" B ") : Error(" B "));
								break;
							default: {
									// Undaubed cards show their position counted from the top,
									// padded to three characters. For example, with 8 cards, i = 2
									// shows "  6".
									int pos = cardsVar.value.Count - i;
									m_Text.Append(Highlight(string.Format("{0,3}", pos)));
								}
								break;
						}
					}
					m_Text.Append("] Top");
					LabelRow(m_Text.ToString());
				}
			}
		}
	}
}
