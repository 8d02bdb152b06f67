using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; // Required for UI components

public class ButtonScriptStartScene : MonoBehaviour
{
    public GameObject settingPopup;
    public bool isMusicOn = true; // Flag to track music state
    public AudioSource backgroundMusic; // Reference to the AudioSource component
    public Image onOffMusicIMG;         // Reference to the Image component
    public Sprite onIMG;         // Sprite for when music is on
    public Sprite offIMG;

    // Start is called before the first frame update
    public void Start()
    {
        // The stored music flag is reset to on every time the start scene loads, whatever was
        // chosen before.
        PlayerPrefs.SetInt("isMusicOn", 1);
    }

    public void ChangeToMainGame()
    {
        SceneManager.LoadScene("MainGameScene");
    }

    public void openSetting()
    {
        settingPopup.SetActive(true);
    }
    public void closeSetting()
    {
        settingPopup.SetActive(false);
    }

    /// <summary>
    /// This writes the choice to PlayerPrefs so that the main game scene starts in the same state.
    /// </summary>
    public void ToggleMusic()
    {
        if (isMusicOn)
        {
            // Music is on, so mute it
            backgroundMusic.Pause();
            isMusicOn = false;
            PlayerPrefs.SetInt("isMusicOn", 0);
            onOffMusicIMG.sprite = offIMG; // Change button image to the off image
        }
        else
        {
            // Music is off, so unmute it
            backgroundMusic.Play();
            isMusicOn = true;
            PlayerPrefs.SetInt("isMusicOn", 1);
            onOffMusicIMG.sprite = onIMG; // Change button image to the on image
        }
    }

}
