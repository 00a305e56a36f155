using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows whose turn it is, each side's remaining balls and the end panel; the scene sets ai and
/// difficulty for BallManager to read.
/// </summary>
public class GUI : MonoBehaviour
{
    public bool ai;
    public int difficulty;

    public GameObject turnLeft;
    public GameObject turnRight;
    public Text ballsLeft;
    public Text ballsRight;
    public GameObject endPanel;
    public Text endText;

    public void SetTurnLeft(bool show)
    {
        turnLeft.SetActive(show);
    }

    public void SetTurnRight(bool show)
    {
        turnRight.SetActive(show);
    }

    public void SetBalls(int player1, int player2)
    {
        ballsLeft.text = player1.ToString();
        ballsRight.text = player2.ToString();
    }

    /// <summary>
    /// Shows the end panel with the result, then the interstitial that BallManager requested at the start.
    /// </summary>
    public void WinGame(bool ai, bool player1Won, int score)
    {
        endPanel.SetActive(true);

        if (ai)
        {
            endText.text = player1Won ? "You win! Score: " + score : "You lose!";
        }
        else
        {
            endText.text = player1Won ? "Player 1 wins!" : "Player 2 wins!";
        }

        TappxManagerUnity.instance.showInterstitial();
    }
}
