/*
 * Shows the diamond balance and the in-game score. GamePrepare resets the score to 0 and shows it
 * before a game.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour
{
    public static TopBar instance;
    public Text diamiondText;
    public Text scoreText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        diamiondText.text = CoreData.instance.GetDiamonds().ToString();
    }

    public void GamePrepare()
    {
        UpdateScore(0);
        ToggleScore(true);
    }

    public void ToggleScore(bool isOn)
    {
        scoreText.gameObject.SetActive(isOn);
    }

    public void UpdateScore(int score)
    {
        scoreText.text = score.ToString();
    }

    public void UpdateDiamond(int amount, Income_Type type)
    {
        // A negative amount spends diamonds. Only gains are reported to analytics, so -50 for a
        // song updates the text but logs nothing.
        CoreData.instance.SetDiamonds(CoreData.instance.GetDiamonds() + amount);
        diamiondText.text = CoreData.instance.GetDiamonds().ToString();
        if (amount > 0)
        {
            AnalyticHelper.Currency_Income(type, amount);
        }
    }
}
