using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tournament select chapter event container.
/// NOTE: This is kind of a "view model" for a very specific view
/// </summary>
public class TournamentChapterEventContainer : MonoBehaviour
{
    public Image trackIcon;
    public Image trackNameLabelBg;
    public TextMeshProUGUI trackNameLabel;
    public TextMeshProUGUI tokensEarnedLabel;
    public Image[] tokenIcons;

    void Awake() { }
}
