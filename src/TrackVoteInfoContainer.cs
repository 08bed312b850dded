/*
 * Holds references to a track's icon, name label with its background, and vote-count label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TrackVoteInfoContainer : MonoBehaviour {

    public Image trackIcon;
    public Image trackNameLabelBg;
    public TextMeshProUGUI trackNameLabel;
    public TextMeshProUGUI numOfVotesLabel;
    
    void Awake() {
    }
}
