using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; // Required for UI components

public class ButtonScriptMainGame : MonoBehaviour
{
    public GameObject PausePopup;
    public AudioSource backgroundMusic; // Reference to the AudioSource component
    public bool isMusicOn = false; // Flag to track music state
    public Image onOffMusicIMG;         // Reference to the Image component
    public Sprite onIMG;         // Sprite for when music is on
    public Sprite offIMG;

    /// <summary>
    /// A missing key reads as 0, so music starts off. Any value other than 0 or 1 leaves the state
    /// as set in the Inspector.
    /// </summary>
    public void Start()
    {
        // Retrieve the value from PlayerPrefs and set isMusicOn
        int musicState = PlayerPrefs.GetInt("isMusicOn");
        if (musicState == 0)
        {
            // Music is off, pause the AudioSource
            backgroundMusic.Pause();
            isMusicOn = false;
            onOffMusicIMG.sprite = offIMG; // Change button image to the off image
        }
        else if (musicState == 1)
        {
            // Music is on, play the AudioSource
            backgroundMusic.Play();
            isMusicOn = true;
            onOffMusicIMG.sprite = onIMG; // Change button image to the on image
        }
    }

    public void ChangeToStart()
    {
        SceneManager.LoadScene("StartMenuScene");
    }

    public void openPause()
    {
        PausePopup.SetActive(true);
    }
    public void closePause()
    {
        PausePopup.SetActive(false);
    }

    /// <summary>
    /// This toggle does not write to PlayerPrefs, so the choice made here is not kept for the next
    /// scene load.
    /// </summary>
    public void ToggleMusic()
    {
        if (isMusicOn)
        {
            // Music is on, so mute it
            backgroundMusic.Pause();
            isMusicOn = false;
            onOffMusicIMG.sprite = offIMG; // Change button image to the off image
        }
        else
        {
            // Music is off, so unmute it
            backgroundMusic.Play();
            isMusicOn = true;
            onOffMusicIMG.sprite = onIMG; // Change button image to the on image
        }
    }
}
