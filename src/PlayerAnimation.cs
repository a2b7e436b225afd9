/*
 * Serializable animation data holding a name, sprite frames, a per-frame time and a flip flag,
 * editable in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerAnimation {
    [SerializeField]
    public string AnimationName;
    [SerializeField]
    public List<Sprite> Frames;
    [SerializeField]
    public float FrameTime;
    [SerializeField]
    public bool Flipped;
}
