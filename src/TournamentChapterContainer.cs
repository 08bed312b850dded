using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tournament select chapter container.
/// NOTE: This is kind of a "view model" for a very specific view
/// </summary>
public class TournamentChapterContainer : MonoBehaviour
{
    public Image chapterKeyArt;
    public Image chapterKeyArtLocked;
    public TextMeshProUGUI chapterTitleLabel;
    public Transform eventsHanger;
    public TournamentChapterEventContainer[] chapterEvents;

    void Awake() { }
}
