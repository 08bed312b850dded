/*
 * Each time this is enabled, it works out the player's language, picks the Japanese or Latin font
 * and outlined material for the label, then sets the localised loading text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class StartupLoadingUI : MonoBehaviour
{
    public DebugSettings debugSettings;
    public TextMeshProUGUI loadingText;
    public FontSettings fontSettings;
    public static StartupLoadingUI instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        // Clears the static reference only if no newer instance has already replaced it.
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnEnable()
    {
        CalneliaSystemLanguage language = PlatformService.isInitialized
            ? PlatformService.hardware.CurrentSystemLanguage
            : PlatformHardware.GetCalneliaSystemLanguageFromSystemLanguage();

        bool isJapanese = language == CalneliaSystemLanguage.Japanese;

        loadingText.font = isJapanese ? fontSettings.japaneseFontAsset : fontSettings.latinFontAsset;
        loadingText.fontSharedMaterial = isJapanese
            ? fontSettings.japaneseFontMaterialOutlined
            : fontSettings.latinFontMaterialOutlined;

        // Refreshes the text component so the swapped font applies before the new string is
        // assigned.
        loadingText.UpdateFontAsset();

        loadingText.text = StringUtility.getLocalisedString("Loading_LoadingLabel", language);
    }
}
