/*
 * Groups inspector references for one join entry: paired unselected and selected background and
 * profile-name images, player index and join labels, and an animator.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class JoinRemoteSessionJoinContainer : MonoBehaviour
{
	//	Inspector

	public Image bgImageUnselected;
	public Image bgImageSelected;

	public Image playerIndexBg;

	public TextMeshProUGUI playerIndexLabel;
	public TextMeshProUGUI joinLabel;

	public Image profileNameBgUnselected;
	public Image profileNameBgSelected;
	public TextMeshProUGUI profileNameLabel;

	public Animator animator;

	private void Awake()
	{
	}
}
