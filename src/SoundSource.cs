/*
 * Pairs an AudioSource with the SoundFile it plays, or null while idle.
 */
using UnityEngine;

public class SoundSource
{
    public AudioSource Source;

    public SoundFile CurrentFile;
}
