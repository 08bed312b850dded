/*
 * The parts of one character card in a character select slider, filled in by
 * CharacterSelectScreen: the card art, name, the car's descriptor and its three star rated stats.
 * offsetContainer is the wrapper above the card that the screen slides away when another card is
 * chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CharacterSelectPortrait : MonoBehaviour
{
    public RectTransform offsetContainer;

    public Image characterInfoCard;
    public TextMeshProUGUI characterNameLabel;
    public TextMeshProUGUI characterInfoStatsTitle;

    public TextMeshProUGUI raceCarStatsLabel0, raceCarStatsLabel1, raceCarStatsLabel2;
    public Image[] statsStars0, statsStars1, statsStars2;
}
