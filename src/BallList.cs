/*
 * Builds the ball shop as one button per entry of CoreData.instance.ballGradient, laid out in a
 * row, and handles clicks that either select an unlocked ball or start unlocking it. Ids in
 * videoItems unlock through a rewarded video; other balls cost diamonds at the remote-configured
 * price. On the video path only unlockingID is recorded, and UnlockBall opens that id when the
 * reward arrives. UpdateBalls rewrites each child's State label from the saved unlock and
 * selection data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BallList : MonoBehaviour
{
    public static BallList instance;
    // the balls a video unlocks instead of diamonds
    public static List<int> videoItems = new List<int> { 3, 6, 9 };
    const float ITEM_WIDTH = 120;

    public GameObject ballContainer;
    public GameObject item;

    /// <summary>
    /// Stays -1 until a locked ball is clicked; UnlockBall depends on a click having set it first.
    /// </summary>
    int unlockingID = -1;

    void Awake()
    {
        instance = this;
    }

    // child i of the container is ball i
    void Start()
    {
        for (int i = 0; i < CoreData.instance.ballGradient.Length; i++)
        {
            // Copied so that each listener captures its own id and not the loop variable shared by
            // all iterations.
            int id = i;
            GameObject ball = Instantiate(item, ballContainer.transform);
            ball.name = "Ball" + i;
            // Example: ball 3 sits 360 units to the right of the container origin.
            ball.transform.localPosition = Vector3.right * ITEM_WIDTH * i;
            ball.GetComponent<Button>().onClick.AddListener(() => Ball_Click(id));
            ball.SetActive(true);
        }
        UpdateBalls();
    }

    public void Ball_Click(int id)
    {
        SoundManager.instance.PlayGameButton();
        if (CoreData.IsOpenBall(id))
        {
            CoreData.SetSelectedBall(id);
        }
        else
        {
            unlockingID = id;
            int price = RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball);
            // Video balls ignore both the price and the diamond balance.
            if (videoItems.Contains(id))
            {
                AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL);
            }
            else if (CoreData.instance.GetDiamonds() >= price)
            {
                // Deducts the price first; SetOpenBall then opens the ball and also selects it.
                TopBar.instance.UpdateDiamond(-price, Income_Type.NONE);
                CoreData.SetOpenBall(id, price, true);
            }
            else
            {
                Util.ShowNeedMore(price, VIDEOREWARD.UNLOCKBALL);
            }
        }
        UpdateBalls();
    }

    // the reward of the video watched for the ball last clicked
    public void UnlockBall()
    {
        CoreData.SetOpenBall(unlockingID, 0, true);
        UpdateBalls();
    }

    public void UpdateBalls()
    {
        string price = RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball).ToString();
        for (int i = 0; i < ballContainer.transform.childCount; i++)
        {
            string state = string.Empty;
            if (CoreData.IsOpenBall(i))
            {
                if (i == CoreData.GetSelectedBall())
                {
                    state = LocalizationManager.instance.GetLocalizedValue("SELECTED");
                }
            }
            else
            {
                // Locked balls show VIDEO or the price; open balls that are not selected keep an
                // empty label.
                state = videoItems.Contains(i) ? LocalizationManager.instance.GetLocalizedValue("VIDEO") : price;
            }
            ballContainer.transform.GetChild(i).Find("State").GetComponent<Text>().text = state;
        }
    }
}
