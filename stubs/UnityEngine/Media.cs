// Stand-in for the Unity engine: sprites, lights, sound and UI, with no drawing or sound output.
// Playing a sound writes the clip's name and volume to standard output.
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Material material;
        public bool flipX;
    }

    public class Light : Behaviour
    {
        public float range = 10;
    }

    public class Canvas : Behaviour
    {
    }

    public class AudioClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        float playedAt = float.NegativeInfinity;

        /// <summary>From Play until the clip's length has passed, or while looping.</summary>
        public bool isPlaying
        {
            get { return clip != null && playedAt != float.NegativeInfinity && (loop || Time.time - playedAt < clip.length); }
        }

        public void Play()
        {
            playedAt = Time.time;
            Console.WriteLine("sound: " + clip?.name + ", volume " + volume.ToString("0.##"));
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Slider : Behaviour
    {
        public float value;
        public float maxValue = 1;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
