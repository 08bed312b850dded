/*
 * Shows the player counter's icon each time the row is enabled; the voice activity icon is only
 * held here.
 */
using UnityEngine;
using UnityEngine.UI;
using SharedModels;
using Calnelia;

public class LobbyScreenPlayerRow : MonoBehaviour {

    public PlayerCounter playerCounter;
    public Image voiceActivityIcon;
    
    void Awake() {
    }

    void OnEnable() {
        playerCounter.setIconVisible(true);
    }
}
