/*
 * Holds one graph row's UI references: its per-stack bars and count label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CalneliaGraphRow : MonoBehaviour
{	
	public PlayerCounter playerCounter;
	public Image voiceCommsIcon;
	public Image[] bars;
	public TextMeshProUGUI dataLabel;
	
	private void Awake ()
	{
	}	
}
