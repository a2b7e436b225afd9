/*
 * Volume controls for the pause menu: the sliders start from SoundManager's current sound and
 * music volumes, and slider changes are passed straight back to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour {

    public Slider soundSlider;
    public Slider musicSlider;

    void Start()
    {
        soundSlider.value = SoundManager.Instance.SoundVolume;
        musicSlider.value = SoundManager.Instance.MusicVolume;
    }

    public void SetSoundVolume(float volume)
    {
        SoundManager.Instance.SetSoundVolume(volume);
    }

    public void SetMusicVolume(float volume)
    {
        SoundManager.Instance.SetMusicVolume(volume);
    }
}
