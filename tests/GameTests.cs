/*
 * Plays the example's scenes through Scenes and Host as the player would, and reads each board as
 * a 36-character string with cell index row × 6 + column and a space for an empty cell. Lines,
 * LineSweets, Swap and FindSwap compute lines of three and useful swaps from the letters alone,
 * without the game's code. OpenWithSwap tries seeds until the dealt board allows a wanted swap.
 * Every test opens its scene through Open, because Host, Random and PlayerPrefs keep static state
 * from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in engine keeps static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's scenes as the player does: buttons by name, clicks and mouse moves at board
/// cells, game time stepped. Boards are read from what is drawn, a letter a cell, row 0 first.
/// </summary>
public class GameTests
{
    /// <summary>
    /// The seed is set before the load so that the dealt board depends on it. The mouse is cleared
    /// because a point left from an earlier hover would otherwise send OnMouseEnter to the new
    /// scene's sweets on the next frame. PlayerPrefs is not reset here.
    /// </summary>
    static void Open(string scene, int seed = 1)
    {
        UnityEngine.Random.InitState(seed);
        Host.MoveMouse(null);
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Host.Settle();
    }

    /// <summary>
    /// Single throws when the current scene has no panel of that name, such as WinPanel in the
    /// start menu.
    /// </summary>
    static bool Shown(string panel) => Scenes.Panels.Single(p => p.name == panel).activeSelf;
    /// <summary>
    /// Drops the letter and keeps the marks; an empty cell makes Substring throw.
    /// </summary>
    static string Marks(int row, int column) => Scenes.Board()[row, column].Substring(1);

    static string Letters()
    {
        string[,] board = Scenes.Board();
        // Cast walks the 2D array row by row, so position row × 6 + column holds that cell's
        // letter, or a space when the cell is empty.
        return string.Concat(board.Cast<string>().Select(cell => cell == "" ? ' ' : cell[0]));
    }

    /// <summary>The lengths of the lines of three or more: along rows, then along columns as negative lengths.</summary>
    static List<int> Lines(string board)
    {
        var lines = new List<int>();
        // Two passes: a * 6 + b walks along row a with sign 1, and b * 6 + a walks up column a
        // with sign -1.
        foreach ((Func<int, int, int> cell, int sign) in new (Func<int, int, int>, int)[] { ((a, b) => a * 6 + b, 1), ((a, b) => b * 6 + a, -1) })
        {
            for (int a = 0; a < 6; a++)
            {
                // length counts the run that ends at b. When the run breaks, length is set to 0,
                // and the loop's length++ makes it 1 for the next b. Example: the row "AAABCD"
                // reaches length 3 at b = 2, where B differs, so 3 is added.
                for (int b = 0, length = 1; b < 6; b++, length++)
                {
                    // b == 5 is tested first, so cell(a, b + 1) never reads past the last column
                    // or row.
                    if (b == 5 || board[cell(a, b)] == ' ' || board[cell(a, b)] != board[cell(a, b + 1)])
                    {
                        if (length >= 3 && board[cell(a, b)] != ' ')
                        {
                            lines.Add(sign * length);
                        }
                        length = 0;
                    }
                }
            }
        }
        return lines;
    }

    /// <summary>How many sweets stand in the lines, a sweet in two lines counted once.</summary>
    static int LineSweets(string board) => Enumerable.Range(0, 36).Count(cell => !Lines(board.Remove(cell, 1).Insert(cell, " ")).SequenceEqual(Lines(board)));

    static string Swap(string board, int first, int second)
    {
        char[] cells = board.ToCharArray();
        (cells[first], cells[second]) = (cells[second], cells[first]);
        return new string(cells);
    }

    /// <summary>A swap of two different sweets side by side that gives a wanted board, as cell indexes.</summary>
    static (int, int)? FindSwap(string board, Func<string, bool> wanted)
    {
        for (int cell = 0; cell < 36; cell++)
        {
            // The neighbours are the cell to the right (none in column 5) and the cell above (none
            // in row 5), with -1 for none, so each pair is tried once.
            foreach (int other in new[] { cell % 6 < 5 ? cell + 1 : -1, cell < 30 ? cell + 6 : -1 })
            {
                // Equal letters are skipped because swapping them changes nothing.
                if (other >= 0 && board[cell] != board[other] && wanted(Swap(board, cell, other)))
                {
                    // Returns the first match in cell order, lower index first.
                    return (cell, other);
                }
            }
        }
        return null;
    }

    /// <summary>Opens the main game on the first seed whose board has no line and a wanted swap.</summary>
    static (int, int) OpenWithSwap(Func<string, bool> wanted)
    {
        // Each try reseeds and deals a fresh board; if seeds 1 to 199 all fail, the test throws.
        for (int seed = 1; seed < 200; seed++)
        {
            Open("MainGameScene", seed);
            // The board must start with no line, so any line after the swap comes from the swap
            // alone.
            if (Lines(Letters()).Count == 0 && FindSwap(Letters(), wanted) is (int, int) swap)
            {
                return swap;
            }
        }
        throw new InvalidOperationException("no seed gives that swap");
    }

    /// <summary>
    /// Cell index 8, for example, is row 1, column 2.
    /// </summary>
    static void Click(int cell) => Host.Click(Scenes.Cell(cell / 6, cell % 6));

    [Fact]
    public void StartMenuOpensPlayingAndStoresTheFlagOn()
    {
        // The flag is stored as 0 first, to show that the start menu writes 1 whatever was stored
        // before.
        PlayerPrefs.SetInt("isMusicOn", 0);
        Open("StartMenuScene");
        Assert.Equal("StartMenuScene", Host.Scene);
        Assert.True(Scenes.Music.isPlaying);
        Assert.Equal(1, PlayerPrefs.GetInt("isMusicOn"));
    }

    [Fact]
    public void SettingsAndPausePopupsShowAndHide()
    {
        Open("StartMenuScene");
        Scenes.Run("openSetting");
        Assert.True(Shown("SettingPopup"));
        Scenes.Run("closeSetting");
        Assert.False(Shown("SettingPopup"));

        Open("MainGameScene");
        Scenes.Run("openPause");
        Assert.True(Shown("PausePopup"));
        Scenes.Run("closePause");
        Assert.False(Shown("PausePopup"));
    }

    [Fact]
    public void StartMenuMusicTogglePausesPlaysAndStoresTheFlag()
    {
        Open("StartMenuScene");
        Scenes.Run("ToggleMusic");
        Assert.False(Scenes.Music.isPlaying);
        Assert.Equal("off", Scenes.Icon.sprite.name);
        Assert.Equal(0, PlayerPrefs.GetInt("isMusicOn"));
        Scenes.Run("ToggleMusic");
        Assert.True(Scenes.Music.isPlaying);
        Assert.Equal("on", Scenes.Icon.sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("isMusicOn"));
    }

    [Fact]
    public void PlayAndBackFollowTheStoredFlagAndTheMainToggleStoresNothing()
    {
        Open("StartMenuScene");
        Scenes.Run("ToggleMusic");
        Scenes.Run("ChangeToMainGame");
        Assert.Equal("MainGameScene", Host.Scene);
        Assert.False(Scenes.Music.isPlaying);
        Assert.Equal("off", Scenes.Icon.sprite.name);

        Scenes.Run("ToggleMusic");
        Assert.True(Scenes.Music.isPlaying);
        Assert.Equal("on", Scenes.Icon.sprite.name);
        Assert.Equal(0, PlayerPrefs.GetInt("isMusicOn"));

        Scenes.Run("ChangeToStart");
        Assert.Equal("StartMenuScene", Host.Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("isMusicOn"));
        Scenes.Run("ChangeToMainGame");
        Assert.True(Scenes.Music.isPlaying);
        Assert.Equal("on", Scenes.Icon.sprite.name);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData(7, true)]
    public void MainGameWithAMissingOrOtherFlag(int? stored, bool playing)
    {
        // With the key missing, GetInt gives 0 and the music starts off; the stored value 7 starts
        // it playing.
        PlayerPrefs.DeleteAll();
        if (stored != null)
        {
            PlayerPrefs.SetInt("isMusicOn", stored.Value);
        }
        Open("MainGameScene");
        Assert.Equal(playing, Scenes.Music.isPlaying);
        Assert.Equal(playing ? "on" : "off", Scenes.Icon.sprite.name);
    }

    [Fact]
    public void BoardIsSixBySixSweetsWithAMoveAtTheMovedPlace()
    {
        Open("MainGameScene");
        // Only copies in the scene have Candy here; the five prefabs were taken out of the scene.
        Assert.Equal(36, Host.Objects.Count(o => o.GetComponent<Candy>() != null));
        Assert.All(Letters(), letter => Assert.Contains(letter, "ABCDE"));
        Assert.NotNull(FindSwap(Letters(), board => Lines(board).Count > 0));
        Assert.Equal("Score: 0", Scenes.Score.text);
        // Seeds 2 to 40 check that dealing never leaves a line on the board.
        for (int seed = 2; seed <= 40; seed++)
        {
            Open("MainGameScene", seed);
            Assert.Empty(Lines(Letters()));
        }
    }

    [Fact]
    public void ClicksSelectHoverHighlightsAndASweetNotBesideClearsBoth()
    {
        Open("MainGameScene");
        Scenes.Run("hover 2 2");
        // "+" is the MovedSquare mark of the hovered cell, and it goes when the mouse moves away.
        Assert.Equal("+", Marks(2, 2));
        Scenes.Run("hover 2 3");
        Assert.Equal("", Marks(2, 2));
        Assert.Equal("+", Marks(2, 3));

        string before = Letters();
        Scenes.Run("click 0 0");
        Assert.Equal("*", Marks(0, 0));
        Scenes.Run("click 0 0");
        Assert.Equal("", Marks(0, 0));

        Scenes.Run("click 0 1");
        Assert.Equal("*", Marks(0, 1));
        Assert.Equal(before, Letters());
        // Cell 3 is row 0, column 3, two columns away from the selected (0, 1).
        Click(3);
        Assert.Equal("", Marks(0, 1));
        Assert.Equal("", Marks(0, 3));
        Assert.Equal(before, Letters());
    }

    [Fact]
    public void SwapWithoutALineGoesBackAfterThreeTenthsOfASecond()
    {
        Open("MainGameScene");
        string before = Letters();
        (int first, int second) = FindSwap(before, board => Lines(board).Count == 0).Value;
        Click(first);
        Click(second);
        // At 0.25 s the swap still shows with the first sweet's mark; by 0.35 s it has gone back,
        // which brackets the 0.3 s wait.
        Host.Step(0.25f);
        Assert.Equal(Swap(before, first, second), Letters());
        Assert.Equal("*", Marks(first / 6, first % 6));
        Host.Step(0.1f);
        Assert.Equal(before, Letters());
        Assert.Equal("", Marks(first / 6, first % 6));
        Assert.Equal("", Marks(second / 6, second % 6));
    }

    [Fact]
    public void SwapWithALineClearsScoresThenDropsAndRefillsAfterASecondEach()
    {
        (int first, int second) = OpenWithSwap(board => Lines(board).SequenceEqual(new[] { 3 }));
        // Host.Click does not step time, yet the score and the blanks show right after the second
        // click.
        Click(first);
        Click(second);
        string cleared = Letters();
        Assert.Equal("Score: 3", Scenes.Score.text);
        Assert.Equal(3, cleared.Count(letter => letter == ' '));
        // Nothing has moved at 0.95 s; by 1.05 s the sweets have dropped.
        Host.Step(0.95f);
        Assert.Equal(cleared, Letters());

        Host.Step(0.1f);
        string dropped = Letters();
        for (int column = 0; column < 6; column++)
        {
            string Column(string board) => string.Concat(Enumerable.Range(0, 6).Select(row => board[row * 6 + column]));
            string kept = Column(cleared).Replace(" ", "");
            // Each column's remaining letters sit in the lowest rows, row 0 first, with the blanks
            // above them.
            Assert.Equal(kept.PadRight(6), Column(dropped));
        }

        Host.Step(0.9f);
        Assert.Equal(dropped, Letters());
        Host.Step(0.1f);
        // After the refill at about 2.05 s, blanks remain just when the refill made a new line
        // that was cleared, which the score shows by passing 3.
        Assert.Equal(Scenes.Score.text != "Score: 3", Letters().Contains(' '));
        Host.Settle();
        // Settle runs any further drops and refills to the end, leaving a full board with no line.
        Assert.DoesNotContain(' ', Letters());
        Assert.Empty(Lines(Letters()));
    }

    /// <summary>Lines of four in a row or a column, of five, and two lines of three that cross.</summary>
    [Theory]
    [InlineData(4, 4)]
    [InlineData(4, -4)]
    [InlineData(5, 5)]
    [InlineData(5, 3, -3)]
    public void EachSweetOfTheLinesIsClearedForOnePoint(int sweets, params int[] lines)
    {
        (int first, int second) = OpenWithSwap(board => Lines(board).SequenceEqual(lines) && LineSweets(board) == sweets);
        // For example, (5, 3, -3) wants a row of three and a column of three that share one sweet,
        // so five sweets clear.
        Click(first);
        Click(second);
        Assert.Equal("Score: " + sweets, Scenes.Score.text);
        Assert.Equal(sweets, Letters().Count(letter => letter == ' '));
    }

    [Fact]
    public void EachClearedSweetScoresAPointAndThirtyShowsTheWinPanel()
    {
        Open("MainGameScene");
        int score = 0;
        while (!Shown("WinPanel"))
        {
            Assert.Equal("Score: " + score, Scenes.Score.text);
            Assert.True(Shown("GoalLabel"));
            (int first, int second) = FindSwap(Letters(), board => Lines(board).Count > 0).Value;
            Click(first);
            Click(second);
            // A clear, then a drop after 1 s and a refill after 1 s more, which may clear again:
            // each 2 s from half a second on shows the sweets that the last refill cleared.
            Host.Step(0.5f);
            score += Letters().Count(letter => letter == ' ');
            for (int refills = 0; Letters().Contains(' '); refills++)
            {
                // Stops the loop if refills keep clearing for 40 seconds of game time.
                Assert.True(refills < 20, "the board does not settle");
                Host.Step(2);
                score += Letters().Count(letter => letter == ' ');
            }
            // The win panel shows once the counted score reaches 30, and not before.
            Assert.Equal(score >= 30, Shown("WinPanel"));
        }
        // The shown score ends at exactly 30, and the goal label is hidden at the end.
        Assert.Equal("Score: 30", Scenes.Score.text);
        Assert.False(Shown("GoalLabel"));
    }
}
