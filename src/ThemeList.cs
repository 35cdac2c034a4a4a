/*
 * Builds a horizontal row of THEME_COUNT theme buttons from a template and labels each one as
 * locked (VIDEO), selected or open. Clicking an open theme selects it for the current song.
 * Clicking a locked one stores its ID and shows a rewarded video, after which UnlockTheme opens
 * and selects that theme and checks the theme achievements.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThemeList : MonoBehaviour
{
    public static ThemeList instance;
    const float ITEM_WIDTH = 200;
    public const int THEME_COUNT = 5;

    public GameObject themeContainer;
    public GameObject item;

    /// <summary>
    /// Stays -1 until a locked theme is clicked; UnlockTheme uses whichever ID was stored last.
    /// </summary>
    int unlockingID = -1;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        for (int i = 0; i < THEME_COUNT; i++)
        {
            // Copies the loop variable so each listener keeps its own ID. Themes sit 200 apart, so
            // theme 3 is at x = 600.
            int id = i;
            GameObject theme = Instantiate(item, themeContainer.transform);
            theme.name = "Theme" + i;
            theme.transform.localPosition = Vector3.right * ITEM_WIDTH * i;
            theme.GetComponent<Button>().onClick.AddListener(() => Theme_Click(id));
            theme.SetActive(true);
        }
        UpdateThemes();
    }

    // an open theme is chosen for the current song; a locked one unlocks by video
    public void Theme_Click(int id)
    {
        SoundManager.instance.PlayGameButton();
        if (CoreData.IsOpenTheme(id))
        {
            CoreData.instance.SetSelectedTheme(id);
        }
        else
        {
            unlockingID = id;
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKTHEME);
        }
        UpdateThemes();
    }

    public void UnlockTheme()
    {
        CoreData.SetOpenTheme(unlockingID);
        CoreData.instance.SetSelectedTheme(unlockingID);
        AchievementObj.CheckTypes(new AchievementType[] { AchievementType.UNLOCK_THEME_2, AchievementType.UNLOCK_THEME_ALL });
        UpdateThemes();
    }

    public void UpdateThemes()
    {
        // The selection is per song and is read from the current song's path.
        int selected = CoreData.GetSelectedTheme(CoreData.instance.GetCurrentSong().path);
        for (int i = 0; i < themeContainer.transform.childCount; i++)
        {
            string state = string.Empty;
            if (!CoreData.IsOpenTheme(i))
            {
                state = LocalizationManager.instance.GetLocalizedValue("VIDEO");
            }
            else if (i == selected)
            {
                state = LocalizationManager.instance.GetLocalizedValue("SELECTED");
            }
            themeContainer.transform.GetChild(i).Find("Name").GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("THEME" + i + "_NAME");
            themeContainer.transform.GetChild(i).Find("State").GetComponent<Text>().text = state;
        }
    }
}
