/// <summary>
/// Nine prompt icon choices, with Look (0) first and Lightbulb last.
/// </summary>
public enum ZonePromptIcons
{
    Look,
    Talk,
    Enter,
    Exit,
    Play,
    Sit,
    Interact,
    DogPaw,
    Lightbulb
}
