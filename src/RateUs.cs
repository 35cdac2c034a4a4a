/*
 * Rate prompt whose state is the RateLater counter in PlayerPrefs: 0 means never answered, each
 * later adds 1, and never-ask stores 99. CheckAndOpenRate shows the popup only while the counter
 * is 0 or 1.
 */
using UnityEngine;

public class RateUs : PopupUI {

    private void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.RATE_US);
    }

    public void DontAsk()
    {
        PlayerPrefs.SetInt("RateLater", 99);
        Close();
    }

    public void Rate()
    {
        Util.RateUs();
        Close();
    }

    public void RateLater()
    {
        PlayerPrefs.SetInt("RateLater", PlayerPrefs.GetInt("RateLater", 0) + 1);
        Close();
    }

    public static void CheckAndOpenRate()
    {
        bool firstRate = PlayerPrefs.GetInt("RateLater", 0) == 0;
        bool secondRate = PlayerPrefs.GetInt("RateLater", 0) == 1;        
        if (PlayerPrefs.GetInt("PlayCount", 0) >= RemoteCfg.GetInt(RemoteCfg.Key.RateAtPlayCount) &&
            (firstRate || secondRate))
        {
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                if (CoreData.GetSongType(song.path, song.type) == SONGTYPE.OPEN)
                {
                    int bestScore = PlayerPrefs.GetInt("bestscore" + song.path);
                    // Needs an open song with a best score above RateAtScore the first time, and
                    // 100 more after one later; with RateAtScore 500 that is 501, then 601. Stops
                    // at the first match.
                    if ((bestScore > RemoteCfg.GetInt(RemoteCfg.Key.RateAtScore) && firstRate)                        
                        || (bestScore > RemoteCfg.GetInt(RemoteCfg.Key.RateAtScore) + 100 && secondRate))
                    {
                        Util.ShowPopUp("RateUs");
                        break;
                    }
                }
            }
        }
    }
}
