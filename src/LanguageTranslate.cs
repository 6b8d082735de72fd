/*
 * Keeps a UI Text showing the localized string for languageKey and refreshes it whenever the
 * language changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageTranslate : MonoBehaviour
{
    [SerializeField]
    private string languageKey;
    private Text languageText;

    private void Start()
    {
        // If the object has no Text component, SetLanguage does nothing.
        languageText = GetComponent<Text>();
        SetLanguage();
        Language.onLanguageChangeEvent += SetLanguage;
    }


    private void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling into a destroyed component.
        Language.onLanguageChangeEvent -= SetLanguage;
    }

    private void SetLanguage()
    {
        if (null != languageText)
        {
            languageText.text = Language.Get(languageKey);
        }
    }
    
}
