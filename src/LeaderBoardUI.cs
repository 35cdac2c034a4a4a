/*
 * Shows the player's avatar and friends rank, and opens the leaderboard for a song. On start, with
 * a signed-in user, it downloads the profile photo and, if friends are already loaded, shows the
 * rank; otherwise FriendLoadedTrigger is left to be called later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardUI : MonoBehaviour
{
    public static LeaderBoardUI instance;
    public BoardManager board;
    public Image avatarImage;
    public Text rankText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (CoreUser.instance.user != null)
        {
            SetProfilePhoto(CoreUser.instance.user.photoUrl);
            if (CoreUser.instance.loadedFriend)
            {
                FriendLoadedTrigger();
            }
        }
    }

    // the board of all songs ("Total") or of one song
    public void Show(string songID)
    {
        SoundManager.instance.PlayGameButton();
        HomeManager.instance.home.SetActive(false);
        board.SetupBoard(Util.SongToBoardId(songID), CoreData.GetBestScore(songID));
    }

    // my rank among my friends
    public void FriendLoadedTrigger()
    {
        long rank = CoreUser.instance.user.GetMyRank("Total");
        // A rank of 0 or less shows nothing; rank 3 shows "#3".
        rankText.text = rank > 0 ? "#" + rank : string.Empty;
    }

    public void SetProfilePhoto(string url)
    {
        StartCoroutine(UpdateProfilePhoto(url));
    }

    IEnumerator UpdateProfilePhoto(string url)
    {
        using (WWW www = new WWW(url))
        {
            // Waits for the download. On an error the avatar keeps its current sprite.
            yield return www;
            if (www.error == null)
            {
                Texture2D texture = Util.RoundTexture(www.texture);
                avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            }
        }
    }
}
