/*
 * Loads the translation table from a CSV grid and serves localized strings. The persistent
 * singleton LocalizationManager builds a key-to-text dictionary for one language in GetDictionary,
 * then raises OnLanguageChange so subscribers such as LocalizedText refresh; GetLocalizedValue
 * reads that dictionary.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}

public class LocalizationManager : MonoBehaviour
{
    public delegate void LanguageChangeHandler();
    public event LanguageChangeHandler OnLanguageChange;

    public static LocalizationManager instance;

    private Dictionary<string, string> localizedText;
    private bool isReady = false;

	private string defaultLanguage = "English";
	private string defaultKey = "Key";
    public List<string> supportedList;
    // The language column the texts come from (LanguageSelection marks it).
    public string currentLanguage;

	/// <summary>
	/// The first instance loads the language data and survives scene loads; any later copy destroys
	/// itself.
	/// </summary>
	void Awake()
    {
        if (instance == null)
        {
           	instance = this;
            GetDictionary(RemoteFilesData.GetLanguageData());

			DontDestroyOnLoad(gameObject);
        } else if (instance != null)
        {
           	Destroy(gameObject);
        }
    }

    /// <summary>
    /// Gets the localized value.
    /// </summary>
    /// <returns>The localized value.</returns>
    /// <param name="key">Key.</param>
    public string GetLocalizedValue(string key)
    {
		// Before a dictionary is loaded the key itself is returned; a missing key comes back with
		// underscores as spaces, e.g. DAILY_QUEST gives DAILY QUEST.
		string result = key;
		if(localizedText != null)
		{
            if (localizedText.ContainsKey(key))
            {
                result = localizedText[key];
            }
            else
            {
                result = key.Replace("_", " ");
            }
		}
        return result;
    }

    /// <summary>
    /// Gets if the language database is loaded.
    /// </summary>
    /// <returns><c>true</c>, if ready, <c>false</c> otherwise.</returns>
    public bool GetIsReady()
    {
        return isReady;
    }

	/// <summary>
	/// The language falls back from the argument to the saved language, then to the system language
	/// (plain Chinese maps to ChineseSimplified), then to English if the choice is not in the
	/// table.
	/// </summary>
	public bool GetDictionary(string csvText, string langID = null)
    {
		string[,] grid = CSVReader.SplitCsvGrid(csvText, true);
		if(grid.Length > 0)
        {
            if (string.IsNullOrEmpty(langID))
            {
                langID = Configuration.GetLanguageID();
            }

            if (string.IsNullOrEmpty(langID))
            {
                langID = Application.systemLanguage == SystemLanguage.Chinese ? SystemLanguage.ChineseSimplified.ToString() : Application.systemLanguage.ToString();
            }

            localizedText = new Dictionary<string, string>();

			supportedList = new List<string>();
			int keyID = 0;
			int langIndex = 0;
			List<int> langRows = new List<int>();

			// Each line of the first index whose first cell is non-empty names a language, or Key
			// for the line of keys; supportedList also holds that Key entry.
			for (int i = 0; i < grid.GetUpperBound(0); i++)
            {
				string s = grid[i,0].Trim();
				if(s != string.Empty)
				{
					if(s == defaultKey)
					{
						keyID = i;
					}
					supportedList.Add(s);
					langRows.Add(i);
				}
			}

			langIndex = supportedList.IndexOf(langID);
			if(langIndex < 0)
			{
				langIndex = supportedList.IndexOf(defaultLanguage);
			}

			if(keyID >= 0 && langIndex >= 0)
			{
				currentLanguage = supportedList[langIndex];
				// Columns with an empty key are skipped, and a repeated key makes Dictionary.Add
				// throw; literal backslash-n sequences become real line breaks.
				for (int i = 0; i < grid.GetUpperBound(1); i++)
				{
					if(grid[keyID,i] != string.Empty)
					{
						localizedText.Add(grid[keyID, i], grid[langRows[langIndex], i].Replace("\\n", "\n"));
					}
				}
			}

            // isReady is set even when no language matched, which leaves an empty dictionary.
            isReady = true;
            if(OnLanguageChange != null)
            {
                OnLanguageChange();
            }

            return true;
        }

        return false;
    }
}
