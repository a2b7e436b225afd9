/*
 * Global static settings: the active key bindings, a KeySets value naming their layout, and sound
 * and music volumes that SoundManager multiplies into each clip's own volume.
 */
using UnityEngine;

public static class SettingsManager
{
    public static Keyset CurrentKeyset;

    public static KeySets Keyset;

    public static float SoundVolume = 1;
    public static float MusicVolume = 1;

    /// <summary>
    /// QWERTY bindings are installed before the class is first used, so CurrentKeyset is set before
    /// any read.
    /// </summary>
    static SettingsManager()
    {
        SetQwertyKeys();
    }

    /// <summary>
    /// Each setter builds a fresh Keyset; AZERTY differs from QWERTY only in Left (Q) and Up (Z).
    /// </summary>
    public static void SetAzertyKeys()
    {
        CurrentKeyset = new Keyset();
        CurrentKeyset.Left = KeyCode.Q;
        CurrentKeyset.Right = KeyCode.D;
        CurrentKeyset.Up = KeyCode.Z;
        CurrentKeyset.Down = KeyCode.S;
        CurrentKeyset.SwingLeft = KeyCode.LeftArrow;
        CurrentKeyset.SwingRight = KeyCode.RightArrow;
        CurrentKeyset.SwingUp = KeyCode.UpArrow;
        CurrentKeyset.SwingDown = KeyCode.DownArrow;
        CurrentKeyset.Ladder = KeyCode.L;
        CurrentKeyset.Jump = KeyCode.Space;

        Keyset = KeySets.Azerty;
    }

    public static void SetQwertyKeys()
    {
        CurrentKeyset = new Keyset();
        CurrentKeyset.Left = KeyCode.A;
        CurrentKeyset.Right = KeyCode.D;
        CurrentKeyset.Up = KeyCode.W;
        CurrentKeyset.Down = KeyCode.S;
        CurrentKeyset.SwingLeft = KeyCode.LeftArrow;
        CurrentKeyset.SwingRight = KeyCode.RightArrow;
        CurrentKeyset.SwingUp = KeyCode.UpArrow;
        CurrentKeyset.SwingDown = KeyCode.DownArrow;
        CurrentKeyset.Ladder = KeyCode.L;
        CurrentKeyset.Jump = KeyCode.Space;

        Keyset = KeySets.Qwerty;
    }
}
