/*
 * Plays one-shot sound effects and background music, both looked up by name in the serialized
 * lists. Effects use a pool of AudioSources: PlaySound takes a free one or adds a new one, and
 * Update returns sources to the free list once they stop. Music has one dedicated source; when a
 * song ends it either replays under LoopMusic or clears and raises OnMusicFinished. Whenever music
 * is silent, a random 30 to 60 second pause starts, after which ChooseSong fades in a random
 * track. Volumes live in SettingsManager and are multiplied by each file's own Volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {

    public List<SoundFile> soundFiles = new List<SoundFile>();
    public List<SoundFile> musicFiles = new List<SoundFile>();

    /// <summary>
    /// Each pooled SoundSource sits in one of these lists; used ones have CurrentFile set.
    /// </summary>
    private List<SoundSource> usedSources = new List<SoundSource>();
    private List<SoundSource> unusedSources = new List<SoundSource>();

    public bool LoopMusic;

    #region Singleton

    /// <summary>
    /// Singleton.
    /// </summary>
    private static SoundManager _instance;

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static SoundManager Instance
    {
        get { return _instance; }
    }

    #endregion

    private SoundSource musicSource;

    public float SoundVolume
    {
        get { return SettingsManager.SoundVolume; }
    }

    public float MusicVolume
    {
        get { return SettingsManager.MusicVolume; }
    }

    /// <summary>
    /// Fade-in and between-song pause state, advanced in Update.
    /// </summary>
    private float fadeTime;
    private float fadeElapsed;
    private bool fadeIn;
    private SoundFile nextSong;
    private float delayTime;
    private float delayElapsed;
    private bool delaying;
    private float destVolume;

    private void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            enabled = false;
        }
        else
        {
            _instance = this;

            musicSource = new SoundSource();
            musicSource.Source = gameObject.AddComponent<AudioSource>();

            // Five effect sources are created up front; PlaySound adds more on demand, so the pool
            // only grows.
            for (int i = 0; i < 5; i++)
            {
                SoundSource ss = new SoundSource();
                ss.CurrentFile = null;
                ss.Source = gameObject.AddComponent<AudioSource>();

                unusedSources.Add(ss);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Music starts on the first frame instead of waiting for a random pause.
        DontDestroyOnLoad(this);

        ChooseSong();
    }

    public void SetSoundVolume(float volume)
    {
        SettingsManager.SoundVolume = volume;

        for (int i = 0; i < usedSources.Count; i++)
        {
            // Each playing effect keeps its own file multiplier.
            usedSources[i].Source.volume = volume * usedSources[i].CurrentFile.Volume;
        }

        // Plays a Dig sound as an audible sample of the new level.
        PlaySound("Dig");
    }

    public void SetMusicVolume(float volume)
    {
        SettingsManager.MusicVolume = volume;

        if (musicSource.CurrentFile == null) return;

        // During a fade only the target changes, so the fade carries on to the new level instead
        // of jumping.
        if (fadeIn)
        {
            destVolume = volume * musicSource.CurrentFile.Volume;
        }
        else
        {
            musicSource.Source.volume = volume * musicSource.CurrentFile.Volume;
        }
    }

    public delegate void MusicFinished();
    /// <summary>
    /// Static delegate, so subscribers are notified through the class rather than an instance.
    /// </summary>
    public static MusicFinished OnMusicFinished;

    public void Update()
    {
        // Iterates backwards so RemoveAt does not skip the next element.
        for (int i = usedSources.Count - 1; i >= 0; i--)
        {
            if (!usedSources[i].Source.isPlaying)
            {
                usedSources[i].CurrentFile = null;
                unusedSources.Add(usedSources[i]);
                usedSources.RemoveAt(i);
            }
        }

        // A non-null CurrentFile marks a song that was started and has now ended, so this fires
        // once per song end.
        if (!musicSource.Source.isPlaying && musicSource.CurrentFile != null)
        {
            if (LoopMusic)
            {
                musicSource.Source.Play();
            }
            else
            {
                musicSource.CurrentFile = null;
                OnMusicFinished?.Invoke();
            }
        }

        if (fadeIn)
        {
            fadeElapsed += Time.deltaTime;
            musicSource.Source.volume = Mathf.Lerp(0, destVolume, Mathf.Clamp01(fadeElapsed / fadeTime));

            if (fadeElapsed > fadeTime) fadeIn = false;
        }

        // Arms the pause once whenever the music source is silent; when it runs out, a random song
        // starts.
        if (!delaying && !musicSource.Source.isPlaying)
        {
            delayElapsed = 0;
            delayTime = UnityEngine.Random.Range(30f, 60f);
            delaying = true;
        }

        if (delaying)
        {
            delayElapsed += Time.deltaTime;
            if (delayElapsed > delayTime)
            {
                delaying = false;
                ChooseSong();
            }
        }
    }

    public void PlaySound(string name)
    {
        SoundSource source = null;

        if (unusedSources.Count > 0)
        {
            // Reuses the first free source; with none free, a new AudioSource is added to this
            // GameObject.
            source = unusedSources[0];
            unusedSources.RemoveAt(0);
        }
        else
        {
            source = new SoundSource();
            source.Source = gameObject.AddComponent<AudioSource>();
        }

        foreach (var ss in soundFiles)
        {
            if (ss.Name == name)
            {
                source.CurrentFile = ss;
                source.Source.clip = ss.audioClip;
                source.Source.volume = SettingsManager.SoundVolume * ss.Volume;
                source.Source.loop = false;
                source.Source.Play();

                usedSources.Add(source);

                return;
            }
        }

        // An unknown name plays nothing, and the source goes back to the free list.
        unusedSources.Add(source);
    }

    public void ChooseSong()
    {
        if (musicFiles.Count == 0) return;

        // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1 can be
        // chosen.
        int songIndex = UnityEngine.Random.Range(0, musicFiles.Count);

        // Random songs fade in over one second.
        PlayMusic(musicFiles[songIndex].Name, true, 1f);
    }

    /// <summary>
    /// Returns false and leaves the current music untouched when no music file has that name; with
    /// fade, the clip starts at volume 0 and Update raises it.
    /// </summary>
    public bool PlayMusic(string name, bool fade = false, float time = 0.1f)
    {
        foreach (var mf in musicFiles)
        {
            if (mf.Name == name)
            {
                musicSource.CurrentFile = mf;
                musicSource.Source.clip = mf.audioClip;
                musicSource.Source.volume = SettingsManager.MusicVolume * mf.Volume;
                musicSource.Source.loop = false;
                musicSource.Source.Play();
                // A song started during the pause after the last one ends that pause.
                delaying = false;

                if (fade)
                {
                    fadeIn = true;
                    fadeTime = time;
                    fadeElapsed = 0;
                    destVolume = SettingsManager.MusicVolume * mf.Volume;
                    musicSource.Source.volume = 0;
                }

                return true;
            }
        }

        return false;
    }
}
