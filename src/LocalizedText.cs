/*
 * Keeps a UI Text showing the localized value for key, refreshing it whenever the
 * LocalizationManager reloads its language.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;
    private Text text;

    private LocalizationManager.LanguageChangeHandler handler;

    void Start()
    {
        text = GetComponent<Text>();
        // If no manager exists at Start, the text is never subscribed and keeps its inspector
        // content.
        if (LocalizationManager.instance != null)
        {
            Subscribe(LocalizationManager.instance);
            LanguageHasChanged();
        }
    }

    /// <summary>
    /// Receives the language changed event and sets localized text.
    /// </summary>
    void LanguageHasChanged()
    {
        text.text = LocalizationManager.instance.GetLocalizedValue(key);
    }

    /// <summary>
    /// Subscibe to manager's OnLanguageChange handler.
    /// </summary>
    /// <param name="localizationManager">Localization manager.</param>
    public void Subscribe(LocalizationManager localizationManager)
    {
        // The handler is kept so OnDestroy can remove the same delegate from the long-lived
        // manager's event.
        handler = new LocalizationManager.LanguageChangeHandler(LanguageHasChanged);
        localizationManager.OnLanguageChange += handler;
    }

    void OnDestroy()
    {
        if (LocalizationManager.instance != null)
        {
            LocalizationManager.instance.OnLanguageChange -= handler;
        }
    }
}
