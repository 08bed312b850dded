/*
 * Holds one character select slot: references to the slot's widgets plus runtime selection state
 * written by CharacterSelectScreen, where -1 means no character or no team.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CharacterSelectSlider : MonoBehaviour
{
    public PlayerCounter playerCounter;
    public SliderSelectControl sliderSelectControl;
    public Button arrowButton;
    public Image divider;
    public TextMeshProUGUI joinLabel;
    public TextMeshProUGUI teamLabel;
    public Image teamLabelBg;
    
    /// <summary>
    /// Runtime-only state, not saved with the scene or prefab.
    /// </summary>
    [System.NonSerialized]
    public TrailsPlayerController linkedPlayerController;
    [System.NonSerialized]
    public int highlightedCharacterIndex;
    [System.NonSerialized]
    public bool didConfirmCharacterSelection;
    [System.NonSerialized]
    public int playerTeamIndex;
    
    private void Awake()
    {
        
    }
}
