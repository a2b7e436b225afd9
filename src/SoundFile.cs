/*
 * Serializable named audio clip with a per-clip volume multiplier.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundFile
{
    public string Name;
    public AudioClip audioClip;
    public float Volume = 1;
}
