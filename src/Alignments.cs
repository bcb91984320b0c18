/// <summary>
/// Lists four corner alignments, pairing top or bottom with left or right.
/// </summary>
public enum Alignments
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
