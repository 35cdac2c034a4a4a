/*
 * Shows the diamonds won this round counting up, and offers a reward ad to double them.
 * X2DiamondFinish adds the current amount once more through TopBar and doubles the controller
 * total. Closing reveals the game-over ball that Start hid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class X2Diamond : PopupUI {

    public static X2Diamond instance;

    GameObject ball;

    public Text diamondText;

    float diamondUpdate = 0f;    

    private void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.X2Diamond);
        instance = this;
        ball = UIController.ui.gameover.GetComponent<GameCompletedUI>().unlockBall.transform.Find("Container/Ball").gameObject;
        diamondText.text = "+" + GameController.controller.diamond;
        ball.SetActive(false);
    }

    private void Update()
    {
        if (diamondUpdate < GameController.controller.diamond)
        {
            // Adds the total scaled by frame time, so the count reaches it in about one second: 60
            // diamonds at 60 fps adds 1 per frame.
            diamondUpdate += Time.deltaTime * GameController.controller.diamond;
            diamondText.text = "+" + Mathf.Round(diamondUpdate);
        }
        else
        {
            diamondText.text = "+" + GameController.controller.diamond;
        }
    }

    public void X2Diamond_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2DIAMOND);
    }

    public void X2DiamondFinish()
    {
        TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.VIDEO_X2);

        GameController.controller.diamond *= 2;
        Close();
    }

    public new void Close()
    {
        // With the default timing the ball appears 0.1 s before the slide-out ends.
        StartCoroutine(ShowBall());
        base.Close();
    }

    IEnumerator ShowBall()
    {
        yield return new WaitForSeconds(animateTime - 0.1f);
        ball.SetActive(true);
    }
}
