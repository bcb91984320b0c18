/*
 * Converts between rich-text tags and short ampersand tokens such as "&hearts;", in both
 * directions. Tokenise swaps each tag for its token and Untokenise swaps each token back; both run
 * four tables in a fixed order (cards, UI, colour, input), with one plain string replace per entry
 * in array order. Every tag ends in a quote and bracket and every token ends in a semicolon, so
 * entries that share a prefix, such as "&1;" and "&10;", do not match each other. Where two
 * entries share one tag, the first entry wins when tokenising, while each token still restores its
 * own tag.
 */
using System;
using UnityEngine;


namespace Fentafen.Localisation
{
	public static class TextTokens
	{
		/// <summary>
		/// Example: "Press &lt;sprite name="ButtonSouth"&gt;" becomes "Press &amp;ButtonSouth;".
		/// </summary>
		public static string Tokenise(string text)
		{
            text = TokeniseCards(text);
            text = TokeniseUI(text);
            text = TokeniseColour(text);
            return TokeniseInput(text);
        }

        public static string TokeniseCards(string text)
        {
            return Tokenise(text, ms_CardsTokens);
        }

        public static string TokeniseUI(string text)
        {
            return Tokenise(text, ms_UITokens);
        }

        public static string TokeniseColour(string text)
        {
            return Tokenise(text, ms_ColourTokens);
        }

        public static string TokeniseInput(string text)
        {
            return Tokenise(text, ms_InputTokens);
        }

        public static string Untokenise(string text)
        {
            text = UntokeniseCards(text);
            text = UntokeniseUI(text);
            text = UntokeniseColour(text);
            return UntokeniseInput(text);
        }

        public static string UntokeniseCards(string text)
        {
            return Untokenise(text, ms_CardsTokens);
        }

        public static string UntokeniseUI(string text)
        {
            return Untokenise(text, ms_UITokens);
        }

        public static string UntokeniseColour(string text)
        {
            return Untokenise(text, ms_ColourTokens);
        }

        public static string UntokeniseInput(string text)
        {
            return Untokenise(text, ms_InputTokens);
        }

        [Serializable]
        private struct Token
        {
            /// <summary>
            /// Pairs a rich-text tag (m_Text) with its token (m_Token).
            /// </summary>
            public Token(string text, string token)
            {
                m_Text = text;
                m_Token = token;
            }

            public string m_Text;
            public string m_Token;
        }

        private static string Tokenise(string text, System.Collections.Generic.IList<Token> tokens)
        {
            // Null, empty or whitespace-only input is returned unchanged.
            if (!string.IsNullOrWhiteSpace(text))
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    // Replace matches ordinally and returns a new string, so each entry works on
                    // the output of the entries before it.
                    text = text.Replace(tokens[i].m_Text, tokens[i].m_Token);
                }
            }
            return text;
        }

        private static string Untokenise(string text, System.Collections.Generic.IList<Token> tokens)
        {
            // Every token starts with an ampersand, so text without one is returned untouched, and
            // null is returned as null.
            if (text != null && text.Contains("&"))
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    text = text.Replace(tokens[i].m_Token, tokens[i].m_Text);
                }
            }
            return text;
        }

        /// <summary>
        /// The suits come in large and small forms from different sprite atlases. The ten numbers
        /// plus ace, king, queen and jack cover the card ranks, and the last four entries use the
        /// same atlas as the large suits.
        /// </summary>
        private static readonly Token[] ms_CardsTokens = new Token[] {
			new Token("<sprite=\"Technique_UI_atlas_02\" name=\"Hearts_Shadow\">",	"&hearts_large;"),
			new Token("<sprite=\"Technique_UI_atlas_02\" name=\"Diamonds_Shadow\">",	"&diamonds_large;"),
			new Token("<sprite=\"Technique_UI_atlas_02\" name=\"Spades_Shadow\">",	"&spades_large;"),
			new Token("<sprite=\"Technique_UI_atlas_02\" name=\"Clubs_Shadow\">",	"&clubs_large;"),

			new Token("<sprite=\"UIAtlas\" name=\"HeartsIcon\">",					"&hearts;"),
			new Token("<sprite=\"UIAtlas\" name=\"DiamondsIcon\">",					"&diamonds;"),
			new Token("<sprite=\"UIAtlas\" name=\"SpadesIcon\">",					"&spades;"),
			new Token("<sprite=\"UIAtlas\" name=\"ClubsIcon\">",					"&clubs;"),

			new Token("<sprite=\"UIAtlas2\" name=\"1Icon\">",						"&1;"),
			new Token("<sprite=\"UIAtlas2\" name=\"2Icon\">",						"&2;"),
			new Token("<sprite=\"UIAtlas2\" name=\"3Icon\">",						"&3;"),
			new Token("<sprite=\"UIAtlas2\" name=\"4Icon\">",						"&4;"),
			new Token("<sprite=\"UIAtlas2\" name=\"5Icon\">",						"&5;"),
			new Token("<sprite=\"UIAtlas2\" name=\"6Icon\">",						"&6;"),
			new Token("<sprite=\"UIAtlas2\" name=\"7Icon\">",						"&7;"),
			new Token("<sprite=\"UIAtlas2\" name=\"8Icon\">",						"&8;"),
			new Token("<sprite=\"UIAtlas2\" name=\"9Icon\">",						"&9;"),
			new Token("<sprite=\"UIAtlas2\" name=\"10Icon\">",						"&10;"),
			new Token("<sprite=\"UIAtlas\" name=\"AIcon\">",						"&ace;"),
			new Token("<sprite=\"UIAtlas\" name=\"KIcon\">",							"&king;"),
			new Token("<sprite=\"UIAtlas\" name=\"QIcon\">",							"&queen;"),
			new Token("<sprite=\"UIAtlas\" name=\"JIcon\">",							"&jack;"),

            new Token("<sprite=\"Technique_UI_atlas_02\" name=\"BentBackwards\">", "&BentBackwards;"),
            new Token("<sprite=\"Technique_UI_atlas_02\" name=\"BentForwards\">", "&BentForwards;"),
            new Token("<sprite=\"Technique_UI_atlas_02\" name=\"RedMakeup\">", "&RedMakeup;"),
            new Token("<sprite=\"Technique_UI_atlas_02\" name=\"BlackMakeup\">", "&BlackMakeup;")
        };

		/// <summary>
		/// Money and cheat icons from the UI atlas.
		/// </summary>
		private static readonly Token[] ms_UITokens = new Token[] {
			new Token("<sprite=\"UIAtlas\" name=\"UIMoney\">",						"&money;"),
			new Token("<sprite=\"UIAtlas\" name=\"InteractionCheat\">",				"&cheat;")
		};

        /// <summary>
        /// Both end tokens map to the same closing tag. Tokenising turns every "&lt;/color&gt;"
        /// into "&amp;end-red;" because that entry comes first, while untokenising either end token
        /// gives "&lt;/color&gt;" back. Example: "&lt;color=yellow&gt;Hi&lt;/color&gt;" becomes
        /// "&amp;start-yellow;Hi&amp;end-red;" and untokenises to the original.
        /// </summary>
        private static readonly Token[] ms_ColourTokens = new Token[] {
            new Token("<color=#FF7F00>",											"&start-red;"),
            new Token("</color>",													"&end-red;"),
            new Token("<color=yellow>",												"&start-yellow;"),
            new Token("</color>",													"&end-yellow;"),
        };

        /// <summary>
        /// Stick, face-button, tap and drag icons name no sprite asset, so TextMeshPro takes them
        /// from its default sprite asset. "&amp;ButtonCancel;" and "&amp;ButtonSubmit;" reuse the
        /// west and south button sprites. Because the west and south entries match those tags
        /// earlier, tokenising yields "&amp;ButtonWest;" and "&amp;ButtonSouth;", and the cancel
        /// and submit tokens only take effect when untokenising.
        /// </summary>
        private static readonly Token[] ms_InputTokens = new Token[]
        {
            new Token("<sprite name=\"LStick\">",										"&LStick;"),
            new Token("<sprite name=\"LStickL\">",										"&LStickL;"),
            new Token("<sprite name=\"LStickR\">",										"&LStickR;"),
            new Token("<sprite name=\"LStickU\">",										"&LStickU;"),
            new Token("<sprite name=\"LStickD\">",										"&LStickD;"),
            new Token("<sprite name=\"LStickH\">",										"&LStickH;"),
            new Token("<sprite name=\"LStickV\">",										"&LStickV;"),
            new Token("<sprite name=\"LStickAll\">",									"&LStickAll;"),
            new Token("<sprite name=\"LStickClockwise\">",								"&LStickClockwise;"),
            new Token("<sprite name=\"LStickAnticlockwise\">",							"&LStickAnticlockwise;"),

            new Token("<sprite name=\"RStick\">",										"&RStick;"),
            new Token("<sprite name=\"RStickV\">",										"&RStickV;"),

            new Token("<sprite name=\"ButtonSouth\">",									"&ButtonSouth;"),
            new Token("<sprite name=\"ButtonNorth\">",									"&ButtonNorth;"),
            new Token("<sprite name=\"ButtonWest\">",									"&ButtonWest;"),
            new Token("<sprite name=\"ButtonEast\">",									"&ButtonEast;"),

            new Token("<sprite name=\"ButtonWest\">",									"&ButtonCancel;"),
            new Token("<sprite name=\"ButtonSouth\">",									"&ButtonSubmit;"),

            new Token("<sprite name=\"Tap\">",											"&Tap;"),
            new Token("<sprite name=\"Tap2\">",											"&Tap2;"),
            new Token("<sprite name=\"TapOnTime\">",									"&TapOnTime;"),

            new Token("<sprite name=\"DragL\">",										"&DragL;"),
            new Token("<sprite name=\"DragR\">",										"&DragR;"),
            new Token("<sprite name=\"DragU\">",										"&DragU;"),
            new Token("<sprite name=\"DragD\">",										"&DragD;"),
            new Token("<sprite name=\"DragH\">",										"&DragH;"),
            new Token("<sprite name=\"DragV\">",										"&DragV;"),
            new Token("<sprite name=\"DragAll\">",										"&DragAll;"),
            new Token("<sprite name=\"DragClockwise\">",								"&DragClockwise;"),
            new Token("<sprite name=\"DragAnticlockwise\">",							"&DragAnticlockwise;"),
            new Token("<sprite name=\"DragShape\">",									"&DragShape;"),
        };
    }
}
