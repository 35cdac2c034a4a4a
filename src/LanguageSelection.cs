/*
 * Language picker popup: each supported language id names a child button in the container, and the
 * active one carries a shared marker object. Start highlights the current language and wires each
 * button's click; a click saves the new id, reloads the localized strings and moves the highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelection : PopupUI
{
	public static LanguageSelection instance;
	public Text langText;
	public GameObject langContainer;
	public GameObject langActive;
	int selectedId;
	// Use this for initialization
	void Start ()
	{
		instance = this;
		string langID = LocalizationManager.instance.currentLanguage;
		AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LANGUAGE_SELECTION);
		// Starts at index 1, so the first supported entry never gets a button, and ids with no
		// matching child are skipped.
		for (int i = 1; i < LocalizationManager.instance.supportedList.Count; i++)
		{
			Transform trans = langContainer.transform.Find(LocalizationManager.instance.supportedList[i]);
			if (trans != null)
			{

				if (LocalizationManager.instance.supportedList[i] == langID)
				{
					ActiveItem(trans.gameObject);
					selectedId = i;
					langText.text = LocalizationManager.instance.supportedList[i];
				}
				// Copies the loop counter so each click handler keeps its own index instead of
				// sharing the loop variable.
				int index = i;
				trans.GetComponent<Button>().onClick.AddListener(() =>
				{
					LanguageClick(index);
				});
			}
		}
	}
	void LanguageClick(int i)
	{
		SoundManager.instance.PlayGameButton();
		// Clicking the language already selected only plays the sound.
		if (selectedId != i)
		{


			langText.text = LocalizationManager.instance.supportedList[i];
			string id = LocalizationManager.instance.supportedList[i];
			Configuration.SetLanguageID(id);
			LocalizationManager.instance.GetDictionary(RemoteFilesData.GetLanguageData(), id);

			Transform selectedItem = langContainer.transform.Find(LocalizationManager.instance.supportedList[selectedId]);
			if (selectedItem != null)
			{
				DeactiveItem(selectedItem.gameObject);
			}

			Transform newSelectedItem = langContainer.transform.Find(LocalizationManager.instance.supportedList[i]);
			if (newSelectedItem != null)
			{
				ActiveItem(newSelectedItem.gameObject);
			}
			selectedId = i;
			AnalyticHelper.ButtonClick(FIRE_EVENT.Change_Language);
		}
	}

	void ActiveItem(GameObject item)
	{
		item.transform.Find("Deactive").gameObject.SetActive(false);
		// The single active marker is moved under the chosen item, so only one item carries it at
		// a time.
		langActive.transform.SetParent(item.transform, false);
	}

	void DeactiveItem(GameObject item)
	{
		item.transform.Find("Deactive").gameObject.SetActive(true);
	}
}
