/*
 * Renders one leaderboard row from a UserEntry, or the pinned row for the current player, reading
 * shared sprites from BoardManager.instance and the player's id from CoreUser.instance. Setup
 * fills name, localized score, rank badge and row highlight for one board id. SetupMe fills only
 * score, rank and avatar. Both pass the avatar URL to UpdateProfilePhoto, which shows the default
 * avatar, downloads the image, rounds it and swaps it in if the row still wants that URL.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BoardItem : MonoBehaviour
{
    public Image bg;

    public Image avatarImage;

    public Text nameText;
    public Text scoreText;

    public Image rankBg;
    public Text rankText;

    /// <summary>
    /// Last avatar URL this row asked for. A repeat setup with the same URL skips the download, and
    /// a download that finishes after the row moved on to another URL is discarded.
    /// </summary>
    public string photoUrl; 

    public void Setup(UserEntry entry, string boardID)
    {
        nameText.text = entry.name;


        // An entry with no scores, or no score for this board, shows 0 rather than failing the
        // lookup.
        if (entry.scores != null && entry.scores.ContainsKey(boardID))
        {
            scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", entry.scores[boardID].ToString());
        }
        else
        {
            scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", "0");
        }
        

        rankText.text = string.Empty;

        // entry.ranks is indexed without a ContainsKey check, so every entry must have a rank for
        // boardID. Ranks 1 to 3 get a medal sprite (the Total or the song variant) and empty rank
        // text. Any other rank shows its number on the default badge.
        if (entry.ranks[boardID] == 1)
        {
            rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank1 : BoardManager.instance.song_rank1;
        }
        else if (entry.ranks[boardID] == 2) 
        {
            rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank2 : BoardManager.instance.song_rank2;
        }
        else if (entry.ranks[boardID] == 3)
        {
            rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank3 : BoardManager.instance.song_rank3;
        }
        else
        {
            rankBg.sprite = BoardManager.instance.rankBgDefault;
            rankText.text = entry.ranks[boardID].ToString();
        }

        if (entry.photoUrl != null)
        {
            StartCoroutine(UpdateProfilePhoto(entry.photoUrl));
        }
        else
        {
            avatarImage.sprite = BoardManager.instance.avatarDefault;
        }

        // The signed-in player's own row gets the highlight background and white text.
        if (CoreUser.instance.user != null && entry.auId == CoreUser.instance.user.auId)
        {
            bg.sprite = BoardManager.instance.bgMe;
            nameText.color = Color.white;
            scoreText.color = Color.white;
        }
        else
        {
            bg.sprite = BoardManager.instance.bgDefault;
            // Other rows copy the rank text color into the name and use it at 70% alpha for the
            // score.
            nameText.color = rankText.color;
            Color c = rankText.color;
            c.a = 0.7f;
            scoreText.color = c;
        }
    }

    public void SetupMe(long rank, int score, string url)
    {
        // A score of 0 or less shows "--" in place of both score and rank.
        scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", score > 0 ? score.ToString() : "--");

        rankText.text = score > 0 ? rank.ToString() : "--";
        // This check runs after the "--" choice and overrides it. A rank equal to the query cap
        // (999) means the count was cut off, so "999+" is shown.
        if (rank == BoardManager.maximumRankLoaded) {
            rankText.text = BoardManager.maximumRankLoaded.ToString() + "+";
        }

        // StartCoroutine cannot run on an inactive object, so an inactive row falls back to the
        // default avatar.
        if (url != null && gameObject.activeSelf)
        {
            StartCoroutine(UpdateProfilePhoto(url));
        }
        else
        {
            avatarImage.sprite = BoardManager.instance.avatarDefault;
        }
    }
    IEnumerator UpdateProfilePhoto(string url) 
    {
        // The same URL as last time does nothing, which keeps whatever sprite is already shown.
        if (photoUrl != url) 
        {
            photoUrl = url;
            avatarImage.sprite = BoardManager.instance.avatarDefault;

            using (WWW www = new WWW(url))
            {
                yield return www;
                // photoUrl == url drops the result if Setup or SetupMe asked for a different URL
                // while this download was running.
                if (www.error == null && photoUrl == url)
                {
                    // If rounding the texture or creating the sprite throws, the error is
                    // swallowed and the default avatar stays.
                    try
                    {
                        Texture2D texture = Util.RoundTexture(www.texture);
                        avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0,0));
						www.Dispose();
                    }
                    catch { }
                }
            }
        }
        
    }
}
