/*
 * TeamSettings is an asset holding a team's GUID, its colours for the UI, car body and track, and
 * an emission strength. The pairing classes group two to six TeamSettings as team0 upward. Because
 * they are Serializable, they can be stored as fields inside other assets and edited in the
 * inspector.
 */
using UnityEngine;
using System;

[Serializable]
public class TeamSettingsPairing2Teams
{
	public TeamSettings team0;
	public TeamSettings team1;
}

[Serializable]
public class TeamSettingsPairing3Teams
{
	public TeamSettings team0;
	public TeamSettings team1;
	public TeamSettings team2;
}

[Serializable]
public class TeamSettingsPairing4Teams
{
	public TeamSettings team0;
	public TeamSettings team1;
	public TeamSettings team2;
	public TeamSettings team3;
}

[Serializable]
public class TeamSettingsPairing5Teams
{
	public TeamSettings team0;
	public TeamSettings team1;
	public TeamSettings team2;
	public TeamSettings team3;
	public TeamSettings team4;
}

[Serializable]
public class TeamSettingsPairing6Teams
{
	public TeamSettings team0;
	public TeamSettings team1;
	public TeamSettings team2;
	public TeamSettings team3;
	public TeamSettings team4;
	public TeamSettings team5;
}






/// <summary>
/// The Color32 fields store each channel as a byte from 0 to 255. emissionPower is a float that the
/// inspector slider keeps within 0–10.
/// </summary>
[CreateAssetMenu(menuName="Trails/TeamSettings")]
public class TeamSettings : ScriptableObject
{
	public string GUID;
	public Color32 uiColour;
	public Color32 liveryColour;
	public Color32 trimColour;
	public Color32 rimColour;
	public Color32 emissionColour;
	
	[Range( 0, 10 )] 
	public float emissionPower;
	
	public Color32 trackColour;
	public Color32 trackGlow;
}
