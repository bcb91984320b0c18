/// <summary>
/// Sprite name constants and matching rich-text tags. COIN and GREYED_COIN repeat those sprite
/// names inline at 65% size, so a rename must change both places.
/// </summary>
internal static class CustomIcons
{
    public const string COIN_NAME = "UIMoney";

    public const string GREYED_COIN_NAME = "UIMoney_Greyed";

    public const string COIN = "<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>";

    public const string GREYED_COIN = "<size=65%><sprite=\"UIAtlas\" name=\"UIMoney_Greyed\"></size>";

    public const string INFINITE_ICON = "<sprite=\"UIAtlas2\" name=\"UIInfiniteIcon\">";
}
