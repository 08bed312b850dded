/*
 * Defines a race mode: the team layout, the race type, which mechanics are switched off, and the
 * paint gate layout.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName="Trails/RaceModeSettings")]
public class RaceMode : ScriptableObject
{
	public string displayName;
	public string GUID;
	public int numOfTeams;
	public int numOfCarsPerTeam;
	public RaceType raceType;
	public bool isBoostingDisabled;
	public bool isPaintingDisabled;
	public bool isPaintAttackingDisabled;

	[FormerlySerializedAs("trackCaptureSwitchLayout")]
	public PaintGateLayout paintGateLayout;
	
	public bool shouldTeamLeaderAutoPaint = false;

	/// <summary>
	/// Computed on each read as numOfTeams × numOfCarsPerTeam, so 4 teams of 2 cars gives 8.
	/// Changing either field changes the result.
	/// </summary>
	public int maxNumOfCarsInGame
	{
		get
		{
			return numOfTeams * numOfCarsPerTeam;
		}
	}
}
