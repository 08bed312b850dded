/*
 * Holder of UI references for one player's row; LevelUpScreen writes the name, XP text, level
 * numbers, icons and bar fill into these fields.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelUpRow : MonoBehaviour {

	public TextMeshProUGUI profileNameLabel;
	public Image levelUpBarFg;
	public TextMeshProUGUI xpAwardedInRaceLabel;
	public TextMeshProUGUI xpUntilNextLevelLabel;
	public TextMeshProUGUI currentLevelNumLabel;
	public TextMeshProUGUI nextLevelNumLabel;
	public Image currentLevelIcon;
	public Image nextLevelIcon;

}
