/*
 * Builds StartMenuScene and MainGameScene in code and registers the builders with Host, so that
 * SceneManager.LoadScene runs one after clearing the old scene. Each builder creates the scene's
 * button behaviour, its panels, a playing music source and an icon, and keeps them in static
 * fields that Run and Screen read afterwards. Run sends a command either by reflection to a button
 * method named in ButtonMethods, or as a click or mouse move at a board cell's world point, and
 * then settles game time. Screen prints the scene, the shown panels and the music state; in the
 * main game it also prints the score and the 6×6 board, which Board reads back from the sprites
 * drawn at each cell.
 */
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The two scenes, built in code and wired as the Inspector would (scene files are not written, and
/// sprites are blank placeholders with names), the player's commands, and the screen.
/// </summary>
public static class Scenes
{
    // Where GridManager draws cell (0, 0) once it has moved the board, and the step between cells.
    const float Left = -4.5f;
    const float Bottom = -1.97f;
    const float Spacing = 1.3f;

    /// <summary>
    /// Both scenes share these two sprites, and Screen and the tests compare their names "on" and
    /// "off".
    /// </summary>
    static readonly Sprite On = new Sprite("on", 1, 1);
    static readonly Sprite Off = new Sprite("off", 1, 1);

    /// <summary>
    /// Every scene build sets these again, so they point at the current scene's objects only after
    /// a load; Run and Screen need a loaded scene.
    /// </summary>
    public static MonoBehaviour Buttons;
    public static string[] ButtonMethods;
    public static GameObject[] Panels;
    public static TextMeshProUGUI Score;
    public static AudioSource Music;
    public static Image Icon;
    /// <summary>
    /// Kept so that Board can leave the background out of whatever is drawn under a cell.
    /// </summary>
    static SpriteRenderer background;

    public static void Register()
    {
        // Nothing is built yet; a builder runs on each load, and registering again replaces the
        // earlier builder, as the tests do before each load.
        Host.Register("StartMenuScene", BuildStartMenu);
        Host.Register("MainGameScene", BuildMainGame);
    }

    static void BuildStartMenu()
    {
        // The builder runs after Host has emptied the old scene, so every GameObject created here
        // joins the new scene.
        var buttons = new GameObject("Buttons").AddComponent<ButtonScriptStartScene>();
        buttons.settingPopup = Panel("SettingPopup", false);
        // Ui creates Music and Icon, so the lines that copy them into the behaviour must come
        // after it.
        Ui(buttons, "ChangeToMainGame openSetting closeSetting ToggleMusic", buttons.settingPopup);
        buttons.backgroundMusic = Music;
        buttons.onOffMusicIMG = Icon;
        buttons.onIMG = On;
        buttons.offIMG = Off;
    }

    static void BuildMainGame()
    {
        var buttons = new GameObject("Buttons").AddComponent<ButtonScriptMainGame>();
        var scoreManager = new GameObject("ScoreManager").AddComponent<ScoreManager>();
        // The chained assignment stores the same text component for ScoreManager and for Screen's
        // score line.
        scoreManager.scoreText = Score = new GameObject("ScoreText").AddComponent<TextMeshProUGUI>();
        scoreManager.winConditionLabel = Panel("GoalLabel", true);
        scoreManager.youwinTable = Panel("WinPanel", false);
        buttons.PausePopup = Panel("PausePopup", false);
        // These panels, in this order, are the ones Screen lists as shown.
        Ui(buttons, "openPause closePause ToggleMusic ChangeToStart", buttons.PausePopup, scoreManager.winConditionLabel, scoreManager.youwinTable);
        buttons.backgroundMusic = Music;
        buttons.isMusicOn = true;
        buttons.onOffMusicIMG = Icon;
        buttons.onIMG = On;
        buttons.offIMG = Off;

        var grid = new GameObject("GridManager").AddComponent<GridManager>();
        grid.scoreManager = scoreManager;
        // As a child of the grid, the background keeps its offset when the grid's transform moves.
        grid.backgroundRenderer = background = Drawn("Background", 10, grid.transform);
        background.transform.position = new Vector3(5, 5, 0);
        // Five prefabs: index 0 is A, and so on up to 4, which is E.
        grid.candyPrefabs = "ABCDE".Select(letter => Sweet(letter.ToString())).ToArray();
    }

    static GameObject Panel(string name, bool shown)
    {
        var panel = new GameObject(name);
        // A hidden panel stays in the scene, and Screen's shown line leaves it out.
        panel.SetActive(shown);
        return panel;
    }

    /// <summary>The buttons' wiring, and the music, playing on load, with its icon.</summary>
    static void Ui(MonoBehaviour buttons, string methods, params GameObject[] panels)
    {
        Buttons = buttons;
        ButtonMethods = methods.Split(' ');
        Panels = panels;
        Music = new GameObject("Music").AddComponent<AudioSource>();
        // The music plays as soon as the scene is built, before any behaviour's Start has run on
        // the next settle.
        Music.Play();
        Icon = new GameObject("MusicButton").AddComponent<Image>();
        Icon.sprite = On;
    }

    static SpriteRenderer Drawn(string sprite, float size, Transform parent)
    {
        var renderer = new GameObject(sprite).AddComponent<SpriteRenderer>();
        // The sprite's size sets the area that draws and takes clicks: a 1-wide sweet covers half
        // a unit on each side of its centre.
        renderer.sprite = new Sprite(sprite, size, size);
        renderer.transform.parent = parent;
        return renderer;
    }

    /// <summary>A sweet prefab: its letter, with a frame for SelectedSquare (*) and one for MovedSquare (+).</summary>
    static GameObject Sweet(string letter)
    {
        // No parent, so the sweet is a top-level object, and its frames are children that move
        // with it.
        SpriteRenderer sweet = Drawn(letter, 1, null);
        var candy = sweet.gameObject.AddComponent<Candy>();
        candy.SelectedSquare = Drawn("*", 1.2f, sweet.transform);
        candy.MovedSquare = Drawn("+", 1.2f, sweet.transform);
        // Taking the sweet and its frames out of the scene keeps them from being drawn or clicked;
        // only copies of them appear on the board.
        return Host.Prefab(sweet.gameObject);
    }

    public static Vector3 Cell(int row, int column)
    {
        // Example: Cell(2, 3) is (-4.5 + 3 × 1.3, -1.97 + 2 × 1.3, 0) = (-0.6, 0.63, 0).
        return new Vector3(Left + column * Spacing, Bottom + row * Spacing, 0);
    }

    /// <summary>What is drawn at each cell, read from the screen: the sweet's letter and the shown frames' marks.</summary>
    public static string[,] Board()
    {
        var board = new string[6, 6];
        for (int row = 0; row < 6; row++)
        {
            for (int column = 0; column < 6; column++)
            {
                // A sweet is added to the scene before its frames, so a cell reads as the letter
                // followed by its shown marks, such as "C+" or "A*". An empty cell gives "".
                // Hidden frames drop out because Host.Drawn skips inactive objects and disabled
                // renderers.
                board[row, column] = string.Concat(Host.Drawn(Cell(row, column)).Where(r => r != background).Select(r => r.sprite.name));
            }
        }
        return board;
    }

    /// <summary>Runs a button's method, or a click or mouse move at a board cell, then lets game time pass.</summary>
    public static void Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A one-word command must be one of the current scene's button methods; any other word
        // falls through to "unknown command".
        if (words.Length == 1 && ButtonMethods.Contains(words[0]))
        {
            // GetMethod with only a name finds public methods only.
            Buttons.GetType().GetMethod(words[0]).Invoke(Buttons, null);
        }
        else if (words.Length == 3 && Host.Scene == "MainGameScene" && int.TryParse(words[1], out int row) && int.TryParse(words[2], out int column)
            && (words[0] == "click" || words[0] == "hover"))
        {
            // Rows and columns are not checked against the 6×6 board; they only choose a world
            // point.
            if (words[0] == "click")
            {
                Host.Click(Cell(row, column));
            }
            else
            {
                Host.MoveMouse(Cell(row, column));
            }
        }
        else
        {
            Console.WriteLine("unknown command: " + command);
        }
        // Runs after every command, unknown ones included, so the coroutines a command started
        // have finished before the screen is printed.
        Host.Settle();
    }

    public static string Screen()
    {
        var screen = new StringBuilder();
        screen.AppendLine("scene: " + Host.Scene);
        // When no panel is active, the line reads "shown: " with nothing after it.
        screen.AppendLine("shown: " + string.Join(", ", Panels.Where(p => p.activeSelf).Select(p => p.name)));
        screen.AppendLine("music: " + (Music.isPlaying ? "playing" : "paused") + ", icon " + Icon.sprite.name);
        if (Host.Scene == "MainGameScene")
        {
            screen.AppendLine(Score.text);
            string[,] board = Board();
            // Row 5 is printed first, so the top printed line is the row with the highest y.
            for (int row = 5; row >= 0; row--)
            {
                // Each cell is padded to four characters, "." stands for an empty cell, and
                // trailing spaces are trimmed from the line.
                screen.AppendLine(string.Concat(Enumerable.Range(0, 6).Select(column => (board[row, column] == "" ? "." : board[row, column]).PadRight(4))).TrimEnd());
            }
        }
        return screen.ToString();
    }
}
