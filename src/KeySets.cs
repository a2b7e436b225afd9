/// <summary>
/// Keyboard layout choices, with explicit values 0, 1 and 2.
/// </summary>
public enum KeySets
{
    Qwerty = 0,
    Azerty = 1,
    Custom = 2
}
