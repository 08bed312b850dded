/*
 * Holds the icon, label, tick and animator references for one tournament target row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentTargetRow : MonoBehaviour
{
    public Image tokenIcon;
    public TextMeshProUGUI targetDisplayLabel;
    public Image tickIcon;
    public Animator animator;
    
    private void Awake ()
    {
    }
}
