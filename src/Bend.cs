/// <summary>
/// Four exclusive bend values, from NotBent (0) through BentBackwards (3).
/// </summary>
public enum Bend
{
    NotBent,
    Marked,
    BentForwards,
    BentBackwards
}
