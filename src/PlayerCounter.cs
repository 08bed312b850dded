/*
 * Shows one player's entry on character select: name, background colour and character icon. Two
 * labels hold the same name, a short one shown beside the icon and a full one shown without it,
 * and getName reads whichever is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerCounter : MonoBehaviour {

	public TextMeshProUGUI profileNameLabel;
	public TextMeshProUGUI profileNameLabelFull;
	public Image profileNameBg;
	public CanvasGroup canvasGroup;
	public Image characterIcon;
	public Button button;
	public Animator animator;

	bool isGuest;

	void Awake() {
		setConfirmationStatus(false);
	}

	/// <summary>
	/// This and setTeamColour both write the same background colour, so whichever runs last wins.
	/// </summary>
	public void setConfirmationStatus(bool didConfirmSelection) {
		profileNameBg.color = didConfirmSelection ? TrailsSettings.ui.characterSelectPlayerCounterSelectedColour : TrailsSettings.ui.characterSelectPlayerCounterUnselectedColour;
	}

	public string getName() {
		if (characterIcon.enabled) {
			return profileNameLabel.text;
		} else {
			return profileNameLabelFull.text;
		}
	}

	public void setName(string name) {
		profileNameLabel.text = profileNameLabelFull.text = name;
	}

	public void setTeamColour(Color colour) {
		profileNameBg.color = colour;
	}

	public void setIconVisible(bool isVisible) {
		// The icon and short label toggle together, always opposite the full label.
		characterIcon.enabled = profileNameLabel.enabled = isVisible;
		profileNameLabelFull.enabled = !isVisible;
	}

}
