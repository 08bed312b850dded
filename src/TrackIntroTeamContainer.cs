/*
 * Holds references to a team header's images, label and logo; its Awake does nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TrackIntroTeamContainer : MonoBehaviour
{

    public Image teamHeaderBg;
    public Image teamHeaderFg;
    public TextMeshProUGUI teamHeaderLabel;
    public Image teamLogoImage;

	void Awake () {
		
	}

}
