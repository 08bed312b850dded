using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tournament select race track container.
/// NOTE: This is kind of a "view model" for a very specific view
/// </summary>
public class TournamentInfoRaceTrackContainer : MonoBehaviour
{
    public Image trackIcon;
    public TextMeshProUGUI trackNameLabel;

    void Awake() { }
}
