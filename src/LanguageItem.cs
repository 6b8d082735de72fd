/*
 * Shows one language choice as a button. Init stores the config and the click callback and sets
 * the label. ResetButtonState disables and whitens the entry that matches the given language. A
 * click reports the entry's language code.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageItem : MonoBehaviour{
    [SerializeField] private Button myButton;
    [SerializeField] private Text languageText;

    private LanguageTypeConfig typeConfig;
    private System.Action<LanguageType> onClickItem;

    public void Init(LanguageTypeConfig config, System.Action<LanguageType> onClick) {
        typeConfig = config;
        onClickItem = onClick;
        
        languageText.text = typeConfig.content;
        myButton.onClick.AddListener(OnClick);
    }

    public void ResetButtonState(LanguageType languageType) {
        if (typeConfig == null) {
            return;
        }

        // The config's integer code is compared with the enum's numeric value, so both must use
        // the same numbering.
        if (typeConfig.langCode == (int)languageType)
        {
            myButton.interactable = false;
            languageText.color = Color.white;
        }
        else
        {
            myButton.interactable = true;
            languageText.color = Color.black;
        }
    }

    private void OnClick() {
        if (null != onClickItem && null != typeConfig) {
            onClickItem((LanguageType)typeConfig.langCode);
        }
    }
}
