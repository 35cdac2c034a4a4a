/*
 * Builds the scrolling achievements screen: Awake creates one row per achievement, and each
 * OnEnable sorts the shared list, then refreshes and stacks the rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour
{
    public GameObject item;
    public RectTransform container;

    List<GameObject> items = new List<GameObject>();

    public static Achievements instance;

    /// <summary>
    /// The row count is fixed here, so OnEnable expects the achievement list to keep the same
    /// length.
    /// </summary>
    void Awake() {
        instance = this;
        Util.UpdateBannerContent(transform);
        for (int i = 0; i < CoreData.instance.achievementList.Count; i++) {
            var obj = GameObject.Instantiate(item);
            items.Add(obj);
        }
    }

    void OnEnable()
    {
        var height = 0f;
        // Orders by status enum value, then by type, so rows with the same status appear in type
        // order.
        CoreData.instance.achievementList.Sort(delegate (AchievementObj x, AchievementObj y)
        {
            int result = x.status.CompareTo(y.status);
            if (result == 0)
            {
                result = x.type.CompareTo(y.type);
            }
            return result;
        });

        for (int i = 0; i < CoreData.instance.achievementList.Count; i++) {
            items[i].GetComponent<AchievementItem>().SetValues(CoreData.instance.achievementList[i]);
            items[i].SetActive(true);
            items[i].transform.SetParent(item.transform.parent, false);
            // Rows are stacked downward from the template's position, one SongList.itemHeight
            // apart; DelayUpdate assigns that position one frame later.
            StartCoroutine(DelayUpdate(items[i], item.transform.localPosition + Vector3.down * height));
            height += SongList.itemHeight;
        }

        // E.g. 20 rows of height 150 give 3000, plus 500 extra scroll space.
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height + 500);
	}

    IEnumerator DelayUpdate(GameObject item, Vector3 localPosition)
    {
        yield return null;
        item.transform.localPosition = localPosition;
    }

    public void Close() {
        gameObject.SetActive(false);
        SoundManager.instance.PlayGameButton();
        HomeManager.instance.ShowHome();
    }
}
