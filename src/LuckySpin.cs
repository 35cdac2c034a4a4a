/*
 * Runs a prize wheel popup. Start fills the diamond slots from remote config and turns slot 3 into
 * a locked-ball or song prize. Spin_Click requests a reward ad, and Spin picks a slot and animates
 * a highlight around the wheel through Effect before ReceivedItem pays out. Each won slot is
 * greyed and removed from items at the start of the next Spin, so indexes shift and the same prize
 * cannot come twice. isSpining blocks Spin_Click until ReceivedItem clears it, and the session
 * ends when one slot remains or the remote spin cap is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LuckySpin : PopupUI
{

    /// <summary>
    /// Wheel slots in display order; Spin removes entries, so an index is only valid until the next
    /// spin.
    /// </summary>
    public List<GameObject> items;

    public GameObject activeBg;

    public GameObject activeItem;

    public GameObject closeBtn;

    public Text spinText;

    public ParticleSystem effect;

    bool isSpining;

    GameObject ball;

    public static LuckySpin instance;

    int spinCount = 0;

    Item activeSong;

    /// <summary>
    /// Index in items of the last won slot, or -1 before the first win; Spin greys out and removes
    /// this slot before choosing again.
    /// </summary>
    int activedItem = -1;

    /// <summary>
    /// Locked ball chosen for the prize slot, or -1 when no ball from index 1 up is still locked.
    /// </summary>
    int activeBall = -1;

    /// <summary>
    /// Scale a highlighted slot grows to; 1.1 gives a grow and shrink duration of about 0.1
    /// seconds.
    /// </summary>
    float scaleMax = 1.1f;    

    private void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LUCKY_SPIN);
        instance = this;
        activeBg.SetActive(false);

        if (UIController.ui != null)
        {
            ball = UIController.ui.gameover.GetComponent<GameCompletedUI>().unlockBall.transform.Find("Container/Ball").gameObject;
            ball.SetActive(false);
        }    

        for (int i = 0; i < items.Count; i++)
        {
            // Slot 3 is the ball or song prize and gets no diamond label.
            if (i == 3) continue;
            items[i].transform.Find("Text").GetComponent<Text>().text = "+" + GetDiamond(i);
        }

        // Sets the scene-wide gravity, which affects every rigidbody, not just this popup.
        Physics.gravity = new Vector3(0, -9.8f, 0);

        spinText.text = LocalizationManager.instance.GetLocalizedValue("SPIN") + "   ";

        activeBall = GetBallID();
        // Half the time, or always when no locked ball exists, the prize slot tries a random song;
        // if that leaves activeSong null, a ball is used when one exists.
        if (UnityEngine.Random.Range(0, 2) == 0 || activeBall < 0) activeSong = CoreData.instance.GetRandomSong();
        if (activeSong == null && activeBall >= 0)
        {
            items[3].transform.Find("Ball").gameObject.SetActive(true);
            items[3].transform.Find("Song").gameObject.SetActive(false);
            items[3].transform.Find("Ball").GetComponent<MeshRenderer>().material = Util.GetBallMaterial(activeBall);
        }
        else if (activeSong != null)
        {
            items[3].transform.Find("Ball").gameObject.SetActive(false);
            items[3].transform.Find("Song").gameObject.SetActive(true);
            items[3].transform.Find("Song/Text").GetComponent<Text>().text = activeSong.name;
        }
        else
        {
            // Nothing to offer in slot 3, so it is marked as already won; the first Spin then
            // greys it out and drops it from items.
            activedItem = 3;
        }

        AnalyticHelper.Lucky_Spin(spinCount);
    }

    public int GetBallID()
    {
        List<int> list = new List<int>();
        // Starts at 1, so ball 0 is never offered; only balls not yet open are candidates.
        for (int i = 1; i < CoreData.instance.ballGradient.Length; i++)
        {
            if (!CoreData.IsOpenBall(i)) list.Add(i);
        }
        if (list.Count == 0) return -1;
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Does not turn the wheel; it only counts and logs the spin and requests a reward ad.
    /// </summary>
    public void Spin_Click()
    {
        if (!isSpining)
        {
            spinCount++;
            AnalyticHelper.Lucky_Spin(spinCount);
            SoundManager.instance.PlayGameButton();

            AdsManager.instance.ShowRewardAds(VIDEOREWARD.LUCKY_SPIN);
        }        
    } 

    public void Spin()
    {
        isSpining = true;

        if (activedItem >= 0)
        {
            items[activedItem].transform.Find("Deactive").gameObject.SetActive(true);
            if (items[activedItem].transform.Find("Ball") != null) items[activedItem].transform.Find("Ball").gameObject.SetActive(false);
            items[activedItem].GetComponent<Image>().enabled = false;
            if (items[activedItem].transform.Find("Song") != null) items[activedItem].transform.Find("Song/Text").gameObject.SetActive(false);
            // Removing shifts every later slot down by one, so activedItem is recomputed below
            // before any further use.
            items.RemoveAt(activedItem);
        }        

        if (items.Count > 1)
        {
            activedItem = GetRandomResult();
            // Seven full laps plus the target index; Effect stops on destination % items.Count,
            // which equals activedItem. Example: 6 slots and result 2 give 44, and 44 % 6 = 2.
            int destination = items.Count * 7 + activedItem;
            StartCoroutine(Effect(destination));
        }
        else
        {
            // With one slot left there is nothing to choose, so it is awarded at once without the
            // animation.
            ReceivedItem(0);
        }
    }

    public int GetRandomResult()
    {
        if (RemoteCfg.GetBool(RemoteCfg.Key.LuckySpin_DecreaseProbability))
        {
            List<int> arr = new List<int>();
            int totalWeight = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // Slot names must parse as integers; the weight falls by 10 per step, so name 0
                // weighs 50 and name 4 weighs 10.
                int weight = (5 - int.Parse(items[i].name)) * 10;
                totalWeight += weight;
                arr.Add(totalWeight);
            }

            // Picks the first slot whose running total exceeds rnd. Example: weights 50, 40 and 30
            // give totals 50, 90 and 120, and rnd 95 selects index 2.
            int rnd = UnityEngine.Random.Range(0, totalWeight);
            for (int i = 0; i < items.Count; i++)
            {
                if (rnd < arr[i]) return i;
            }

            return 0;
        }
        else
        {
            return UnityEngine.Random.Range(0, items.Count);
        }
    }

    public IEnumerator Effect(int destination)
    {
        int i = -1;
        float time = 0.2f;
        do
        {
            i++;
            // The wait grows by 0.1 s on each of the last five steps, so the highlight slows
            // through 0.3, 0.4, 0.5, 0.6 and 0.7 s before stopping.
            if (destination - i < 5) time = time + 0.1f;
            yield return new WaitForSeconds(time);    
            SoundManager.instance.PlayGameButton();
            activeBg.SetActive(true);
            int j = i % items.Count;
            if (activeItem != null) StartCoroutine(ZoomOutEffect(activeItem));
            activeItem = items[j];            
            activeBg.transform.position = items[j].transform.position;
            StartCoroutine(ZoomInEffect(items[j]));
        } while (i < destination);
        ReceivedItem(destination % items.Count);
    }    

    public IEnumerator ZoomInEffect(GameObject item)
    {
        float t = 0f;
        float time = scaleMax - 1;
        item.transform.localScale = Vector3.one;
        while (t < time)
        {
            t += Time.deltaTime;
            // Grows by one unit per second, so reaching scaleMax takes about scaleMax - 1 seconds;
            // the line after the loop snaps to the exact value after frame overshoot.
            item.transform.localScale += Vector3.one * Time.deltaTime;
            yield return null;
        }
        item.transform.localScale = Vector3.one * scaleMax;
    }

    public IEnumerator ZoomOutEffect(GameObject item)
    {
        float t = 0f;
        float time = scaleMax - 1;
        // Only a slot that finished growing is shrunk; one still mid-grow keeps its current scale.
        if (Mathf.Approximately(item.transform.localScale.x, scaleMax))
        {
            while (t < time)
            {
                t += Time.deltaTime;
                item.transform.localScale -= Vector3.one * Time.deltaTime;
                yield return null;
            }
            item.transform.localScale = Vector3.one;
        }        
    }    

    private void ReceivedItem(int id)
    {
        SoundManager.instance.PlayCheckPoint();

        if (activeItem != null && activeItem != items[id]) StartCoroutine(ZoomOutEffect(activeItem));
        activeItem = items[id];
        activeBg.transform.position = items[id].transform.position;
        effect.transform.SetParent(items[id].transform, false);
        effect.Play();

        // Hides the spin button's container and shows close when nothing remains to win or the
        // remote spin cap is reached.
        if (items.Count == 1 || spinCount >= RemoteCfg.GetInt(RemoteCfg.Key.LuckySpin_MaxSpin))
        {
            spinText.transform.parent.parent.gameObject.SetActive(false);
            closeBtn.SetActive(true);
        }
        else
        {
            spinText.text = LocalizationManager.instance.GetLocalizedValue("SPIN_AGAIN");
        }

        // Transform.Find with a plain name searches direct children only, so the prize slot, whose
        // label sits under Song, falls through to the ball or song branch.
        if (items[id].transform.Find("Text") != null)
        {
            // Reads the payout back from the label written in Start, stripping the plus sign:
            // "+20" gives 20.
            int diamond = int.Parse(items[id].transform.Find("Text").GetComponent<Text>().text.Replace("+", string.Empty));
            TopBar.instance.UpdateDiamond(diamond, Income_Type.LUCKY_SPIN);

            GameController.controller.diamond += (diamond);
        }
        else if (items[id].transform.Find("Ball").gameObject.activeSelf)
        {
            CoreData.SetOpenBall(activeBall, -1, true);
         }
        else
        {
            items[id].transform.Find("Song/Text").gameObject.SetActive(true);
            CoreData.instance.SetOpenSong(activeSong.path, -1, true);
        }

        // Re-enables Spin_Click; until here a further tap is ignored.
        isSpining = false;
    }

    public void BallSong_Click()
    {
        if (activeItem != null)
        {            
            // Acts only when the highlighted slot shows a ball or song prize; the ball branch
            // applies the selected ball's material and replays the game-over flow, the song branch
            // starts play of the won song.
            if (activeItem.transform.Find("Ball") != null && activeItem.transform.Find("Ball").gameObject.activeSelf && activeBall >= 0)
            {
                SoundManager.instance.PlayGameButton();
                Ball.b.mr.material = Util.GetBallMaterial(CoreData.GetSelectedBall());
                Close();
                UIController.ui.gameover.GetComponent<GameCompletedUI>().Replay();
            }
            else if (activeItem.transform.Find("Song") != null && activeItem.transform.Find("Song").gameObject.activeSelf && activeSong != null)
            {
                SoundManager.instance.PlayGameButton();
                Util.GoToGamePlay(activeSong.path);
            }            
        }
    }    

    /// <summary>
    /// Hides PopupUI.Close, so the ball reveal only runs when Close is called through a LuckySpin
    /// reference.
    /// </summary>
    public new void Close()
    {
        if (ball != null) StartCoroutine(ShowBall());
        base.Close();
    }

    IEnumerator ShowBall()
    {
        // Reveals the game-over ball shortly before the close slide ends; the 0.3 s default gives
        // 0.2 s.
        yield return new WaitForSeconds(animateTime - 0.1f);
        ball.SetActive(true);
    }

    int GetDiamond(int id)
    {
        // Builds the remote key name from the 1-based slot, so id 0 reads LuckySpin_Item1;
        // Enum.Parse throws if no such key exists.
        RemoteCfg.Key key = (RemoteCfg.Key)Enum.Parse(typeof(RemoteCfg.Key), "LuckySpin_Item" + (id + 1));
        return RemoteCfg.GetInt(key);
    }
}
