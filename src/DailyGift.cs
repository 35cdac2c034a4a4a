/*
 * Five-day daily reward popup. Each day's gift is a remote-config string: "B" for a ball, "S" for
 * a song, otherwise a number of diamonds. GetActiveDay compares the stored claim date with now to
 * pick the day that can be claimed, if any, and resets the streak after a missed day or a finished
 * cycle. Claim grants the gift and stores the day and time. After a claim, a second press on Claim
 * plays with the ball or song that was won. Close scrolls the song list to a won song and
 * refreshes the ball list.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Database;
using System;

public class DailyGift : PopupUI
{
    public static DailyGift instance;
    public Image[] days;
    public Sprite receivedSprite;
    public GameObject diamonEffect;

    public GameObject claimBtn;

    public GameObject ballPreview;
    public GameObject songPreview;

    public Text countDownText;

    Item songActive;
    /// <summary>
    /// -1 means nothing can be claimed now. Update then shows the countdown.
    /// </summary>
    int activedDay = -1;
    int ballActiveID = -1;
    void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.DAILY_GIFT);
    }

    void Start()
    {
        for (int i = 0; i < 5; i++)
        {
            string val = GetGift(i);

            if (val == "B")
            {
                days[i].transform.Find("Item/Ball").gameObject.SetActive(true);
                days[i].transform.Find("Item/Song").gameObject.SetActive(false);
                days[i].transform.Find("Item/Diamond").gameObject.SetActive(false);
            }
            else if (val == "S")
            {
                days[i].transform.Find("Item/Ball").gameObject.SetActive(false);
                days[i].transform.Find("Item/Song").gameObject.SetActive(true);
                days[i].transform.Find("Item/Diamond").gameObject.SetActive(false);
            }
            else
            {
                days[i].transform.Find("Item/Ball").gameObject.SetActive(false);
                days[i].transform.Find("Item/Song").gameObject.SetActive(false);
                days[i].transform.Find("Item/Diamond").gameObject.SetActive(true);
                days[i].transform.Find("Item/Diamond/Text").GetComponent<Text>().text = val;
            }
        }

        Prepare();
    }

    public string GetGift(int day)
    {
        // Builds the key name from the day index, e.g. day 0 becomes DailyGift_Day1. Enum.Parse
        // throws if no such key exists.
        RemoteCfg.Key key = (RemoteCfg.Key)Enum.Parse(typeof(RemoteCfg.Key), "DailyGift_Day" + (day + 1).ToString());
        return RemoteCfg.GetString(key);
    }

    void Update()
    {
        if (activedDay == -1)
        {
            // Local time left until midnight. For example, at 21:15:30 it shows 02 : 44 : 29.
            countDownText.text =
            string.Format("{0:00}", (23 - DateTime.Now.Hour)) + " : " +
            string.Format("{0:00}", (59 - DateTime.Now.Minute)) + " : " +
            string.Format("{0:00}", (59 - DateTime.Now.Second));
        }
    }
    void Prepare()
    {
        activedDay = GetActiveDay();
        int receviedDay = Configuration.GetDailyGiftNumber();

        // Day 0 starts a new cycle, so no earlier day is drawn as received.
        if (activedDay == 0) receviedDay = -1; 

        if (activedDay == -1)
        {
            claimBtn.SetActive(false);
        }
        else
        {
            ActivatedDay(activedDay);
            claimBtn.SetActive(true);
        }

        // Marks every day up to the last claimed one as received.
        for (int i = 0; i <= receviedDay; i++)
        {
            ReceivedDay(i);
        }
    }

    public static int GetActiveDay()
    {
        int day = -1;

        // The stored date was written with DateTime.ToString, so parsing relies on the same
        // culture format.
        DateTime date = DateTime.Parse(Configuration.GetDailyGiftDate());

        // Whole days from the stored date's midnight to now. For example, a claim yesterday at
        // 23:00 checked today at 08:00 gives 1.x, which truncates to 1.
        int total_date = (int)(DateTime.Now - date.Date).TotalDays;

        // A stored date in the future counts as 0 days, so nothing is claimable until a later
        // check gives 1 day.
        if (date > DateTime.Now)
        {
            date = DateTime.Now;
            total_date = 0;
        }

        // A gap of two days or more restarts the streak. It stores -2 and yesterday's date, so
        // later calls see a 1-day gap, and -2 + 1 is clamped to day 0 below. A gap of 0 leaves day
        // at -1, meaning already claimed today.
        if (total_date > 1)
        {
            Configuration.SetDailyGift(-2, DateTime.Now.AddDays(-1).ToString());
            day = 0;
        }
        else if (total_date == 1)
        {
            int active_day = Configuration.GetDailyGiftNumber() + 1;
            if (active_day < 0) active_day = 0;
            // Days 0 to 4 follow in order. After day 4 is claimed, the cycle restarts at day 0 the
            // same way as a missed day.
            if (active_day < 5)
            {
                day = active_day;
            }
            else
            {
				Configuration.SetDailyGift(-2, DateTime.Now.AddDays(-1).ToString());
                day = 0;
            }
        }

        return day;
    }

    public void Claim()
    {
        // Claim has three modes: grant today's gift, then play with a won ball, or else play with
        // a won song. A diamond gift leaves no play mode, so later presses do nothing.
        if (activedDay >= 0)
        {
            string val = GetGift(activedDay);
            days[activedDay].sprite = receivedSprite;

            int claimDiamond = 0;
            if (val == "B")
            {
                System.Collections.Generic.List<int> ballIndexs = new System.Collections.Generic.List<int>();
                // Index 0 is skipped, and only locked balls are candidates. When every ball is
                // already open, the ball price is paid out in diamonds instead.
                for (int i = 1; i < CoreData.instance.ballGradient.Length; i++)
                {
                    if (!CoreData.IsOpenBall(i))
                    {
                        ballIndexs.Add(i);
                    }
                }
                if (ballIndexs.Count == 0)
                {
                    claimDiamond = RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball);
                    TopBar.instance.UpdateDiamond(claimDiamond, Income_Type.DAILY_GIFT);
                }
                else
                {
                    ballActiveID = ballIndexs[UnityEngine.Random.Range(0, ballIndexs.Count)];
                    // The preview copies the sprite of the matching child in the home ball list.
                    // This assumes that child index equals the ball index.
                    GameObject giftItem = HomeManager.instance.ballList.ballContainer.transform.GetChild(ballActiveID).transform.GetChild(0).gameObject;
                    GameObject newItem = Instantiate(ballPreview);
                    newItem.transform.SetParent(days[activedDay].transform, false);
                    CoreData.SetOpenBall(ballActiveID);
                    newItem.GetComponent<Image>().sprite = giftItem.GetComponent<Image>().sprite;
                    newItem.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                    days[activedDay].transform.Find("Item/Ball").gameObject.SetActive(false);

                    diamonEffect.SetActive(true);
                }
            }
            else if (val == "S")
            {
                // With no song left to give, the song upload price is paid out in diamonds
                // instead.
                songActive = CoreData.instance.GetRandomSong();
                if (songActive != null)
                {
                    GameObject newItem = Instantiate(songPreview);
                    newItem.transform.SetParent(days[activedDay].transform, false);
                    CoreData.instance.SetOpenSong(songActive.path);
                    newItem.transform.Find("Text").GetComponent<Text>().text = songActive.name;
                    newItem.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                    days[activedDay].transform.Find("Item/Song").gameObject.SetActive(false);

                    diamonEffect.SetActive(true);
                }
                else
                {
                    claimDiamond = RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song);
                    TopBar.instance.UpdateDiamond(claimDiamond, Income_Type.DAILY_GIFT);
                }
            }
            else
            {
                // Any value other than "B" or "S" must parse as an integer, otherwise int.Parse
                // throws.
                int diamond = int.Parse(val);
                TopBar.instance.UpdateDiamond(diamond, Income_Type.DAILY_GIFT);
            }

            ReceivedDay(activedDay, true);
            // Stores the claimed day and the current time. GetActiveDay measures the next claim
            // from these.
            Configuration.SetDailyGift(activedDay, DateTime.Now.ToString());

            SoundManager.instance.PlayGameButton();

            claimBtn.SetActive(false);
            claimBtn.transform.parent.Find("Close").gameObject.SetActive(true);
            // Clearing activedDay hides the claim state and sends the next press to the play
            // branches.
            activedDay = -1;
        }
        else if (ballActiveID >= 0)
        {
            diamonEffect.SetActive(false);
            // A ball gift starts play with no song path.
            Util.GoToGamePlay(null);
        }
        else if (songActive != null)
        {
            diamonEffect.SetActive(false);
           Util.GoToGamePlay(songActive.path);


        }
    }
    public void ActivatedDay(int day)
    {
        diamonEffect.transform.SetParent(days[day].transform, false);
        diamonEffect.SetActive(true);
    }

    public void ReceivedDay(int day, bool isClaim = false)
    {
        days[day].sprite = receivedSprite;
    }
    /// <summary>
    /// Scrolls the song list to a won song, if one was won and the list exists, and refreshes ball
    /// states before the base close.
    /// </summary>
    public void Close()
    {
        if (songActive != null && SongList.instance != null)
        {
            SongList.instance.ScrollToSong(songActive.path);
        }
        BallList.instance.UpdateBalls();
        base.Close();
    }

}
