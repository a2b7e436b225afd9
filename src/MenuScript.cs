/*
 * Runs the main menu: it loads the current volumes into the sliders, starts the game scene, quits,
 * and switches the keyboard layout. Choosing a layout updates SettingsManager, colours the chosen
 * panel green and the other red, and shows only the matching key guide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuScript : MonoBehaviour {

    public Image AzertyPanel;
    public Image QwertyPanel;
    public Slider soundSlider;
    public Slider musicSlider;

    public GameObject QwertyKeyPanel;
    public GameObject AzertyKeyPanel;

    void Start()
    {
        soundSlider.value = SoundManager.Instance.SoundVolume;
        musicSlider.value = SoundManager.Instance.MusicVolume;
    }

    public void StartGame()
    {
        // Hides the menu before requesting the game scene.
        this.gameObject.SetActive(false);
        SoundManager.Instance.PlaySound("Button");
        SceneManager.LoadScene("GameScene");
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void SetAzerty()
    {
        SetKeys(KeySets.Azerty);
        SoundManager.Instance.PlaySound("Button");
    }

    public void SetQwerty()
    {
        SetKeys(KeySets.Qwerty);
        SoundManager.Instance.PlaySound("Button");
    }

    private void SetKeys(KeySets keys)
    {
        if (keys == KeySets.Azerty)
        {
            SettingsManager.SetAzertyKeys();
            AzertyPanel.color = Color.green;
            QwertyPanel.color = Color.red;

            AzertyKeyPanel.SetActive(true);
            QwertyKeyPanel.SetActive(false);
            // Returning here sends every layout other than Azerty down the Qwerty path below.
            return;
        }
        SettingsManager.SetQwertyKeys();
        AzertyPanel.color = Color.red;
        QwertyPanel.color = Color.green;

        AzertyKeyPanel.SetActive(false);
        QwertyKeyPanel.SetActive(true); 
    }
}
