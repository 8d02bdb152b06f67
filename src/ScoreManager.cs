/*
 * Keeps the score that GridManager.deleteAllMatched adds to and shows it on screen; from 30 points
 * on, it displays 30, hides the win-condition label and shows the win table.
 */
using UnityEngine;
using TMPro;

public class ScoreManager : MonoBehaviour
{
    public TextMeshProUGUI scoreText;
    public GameObject winConditionLabel;
    public GameObject youwinTable;     

    private int score = 0;

    // Start is called before the first frame update
    void Start()
    {
        UpdateScoreText();
    }

    public void IncreaseScore(int amount)
    {
        score += amount;
        UpdateScoreText();
    }

    private void UpdateScoreText()
    {
        // An overshoot, such as 29 plus 3, still displays 30.
        if (score >= 30)
        {
            scoreText.text = "Score: 30";
            winConditionLabel.SetActive(false);
            youwinTable.SetActive(true);
        }
        else
        {
            scoreText.text = "Score: " + score.ToString();
        }
    }
}
