/*
 * Supported languages, each tagged through Description with a language code that reflection can
 * read. None is -1, so English is 0.
 */
using System.ComponentModel;

namespace Fentafen.Localisation
{
	public enum Languages
	{
		None = -1,
		[Description("en")]
		English,
		[Description("fr")]
		French,
		[Description("it")]
		Italian,
		[Description("de")]
		German,
		[Description("es")]
		Spanish,
		[Description("pt")]
		PortugueseBrazilian,
		[Description("ru")]
		Russian,
		[Description("ja")]
		Japanese,
		[Description("ko")]
		Korean,
		[Description("zh-CHT")]
		ChineseTraditional,
		[Description("zh-CHS")]
		ChineseSimplified
	}
}
