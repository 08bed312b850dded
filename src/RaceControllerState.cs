/*
 * Builds the immutable settings for one race and decides which teams take part. The constructor
 * copies the race options into properties with private setters and takes its team GUIDs from the
 * caller or, if none are given, from getNewTeamGUIDs. That static method reads
 * raceMode.numOfTeams, picks one pairing at random from the matching TrailsSettings.game table and
 * returns its teams' GUIDs in order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaceControllerState {
	public const int cMaxNumOfTeamGUIDs = 6;
	/// <summary>
	/// The six-slot initial array is always replaced by the constructor, so its final length is
	/// whatever was passed in or returned by getNewTeamGUIDs, not necessarily six.
	/// </summary>
	[System.NonSerialized]
	public string[] teamGUIDs = new string[cMaxNumOfTeamGUIDs]; // this is a whole array instead of member variables to make generic matching code easier
	
	public RaceControllerState (uint numOfLaps, bool isInfiniteRace, bool isAIDisabled, bool isMirrorModeEnabled, bool isReverseModeEnabled, TrackSettings track, RaceMode raceMode, RubberBandingSettings.AIDifficulty aiDifficulty, string[] teamGUIDs = null) {
		this.numOfLaps = numOfLaps;
		this.isInfiniteRace = isInfiniteRace;
		this.isAIDisabled = isAIDisabled;
		// A passed array is stored by reference, so later changes to it by the caller show here;
		// null asks for a fresh random set sized to raceMode.
		this.teamGUIDs = teamGUIDs != null ? teamGUIDs : getNewTeamGUIDs(raceMode);
		this.isMirrorModeEnabled = isMirrorModeEnabled;
		this.isReverseModeEnabled = isReverseModeEnabled;
		this.track = track;
		this.raceMode = raceMode;
		this.aiDifficulty = aiDifficulty;
	}

	/// <summary>
	/// These are set only in the constructor, so a state cannot be changed after it is built.
	/// </summary>
	public uint numOfLaps {get; private set;}
	public bool isInfiniteRace {get; private set;}
	public bool isAIDisabled {get; private set;}
	public bool isMirrorModeEnabled {get; private set;}
	public bool isReverseModeEnabled {get; private set;}
	public TrackSettings track {get; private set;}
	public RaceMode raceMode {get; private set;}
	public RubberBandingSettings.AIDifficulty aiDifficulty {get; private set;}

	// Other Methods

	public static string[] getNewTeamGUIDs (RaceMode raceMode) {
		// Starting below zero makes the branch taken draw its pairing index at random.
		int index = -1;
		List<string> teamGUIDList = new List<string>();
		
		int numOfTeams = raceMode.numOfTeams;
		if (numOfTeams == 1) {
			if (index < 0) {
				// The int overload of Random.Range excludes its maximum, so a table of length 3
				// yields 0, 1 or 2.
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings1Team.Length);
			}
			TeamSettings settings = TrailsSettings.game.teamSettingsPairings1Team[index];
			teamGUIDList.Add(settings.GUID);

		} else if (numOfTeams == 2) {
			if (index < 0) {
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings2Teams.Length);
			}
			TeamSettingsPairing2Teams settings = TrailsSettings.game.teamSettingsPairings2Teams[index];
			// GUIDs are added in team0, team1 order, so array slot n holds team n of the chosen
			// pairing.
			teamGUIDList.Add(settings.team0.GUID);
			teamGUIDList.Add(settings.team1.GUID);
			
		} else if (numOfTeams == 3) {
			if (index < 0) {
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings3Teams.Length);
			}
			TeamSettingsPairing3Teams settings = TrailsSettings.game.teamSettingsPairings3Teams[index];
			teamGUIDList.Add(settings.team0.GUID);
			teamGUIDList.Add(settings.team1.GUID);
			teamGUIDList.Add(settings.team2.GUID);
			
		} else if (numOfTeams == 4) {
			if (index < 0) {
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings4Teams.Length);
			}
			TeamSettingsPairing4Teams settings = TrailsSettings.game.teamSettingsPairings4Teams[index];
			teamGUIDList.Add(settings.team0.GUID);
			teamGUIDList.Add(settings.team1.GUID);
			teamGUIDList.Add(settings.team2.GUID);
			teamGUIDList.Add(settings.team3.GUID);
			
		} else if (numOfTeams == 5) {
			if (index < 0) {
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings5Teams.Length);
			}
			TeamSettingsPairing5Teams settings = TrailsSettings.game.teamSettingsPairings5Teams[index];
			teamGUIDList.Add(settings.team0.GUID);
			teamGUIDList.Add(settings.team1.GUID);
			teamGUIDList.Add(settings.team2.GUID);
			teamGUIDList.Add(settings.team3.GUID);
			teamGUIDList.Add(settings.team4.GUID);
			
		} else if (numOfTeams == 6) {
			if (index < 0) {
				index = UnityEngine.Random.Range(0, TrailsSettings.game.teamSettingsPairings6Teams.Length);
			}
			TeamSettingsPairing6Teams settings = TrailsSettings.game.teamSettingsPairings6Teams[index];
			teamGUIDList.Add(settings.team0.GUID);
			teamGUIDList.Add(settings.team1.GUID);
			teamGUIDList.Add(settings.team2.GUID);
			teamGUIDList.Add(settings.team3.GUID);
			teamGUIDList.Add(settings.team4.GUID);
			teamGUIDList.Add(settings.team5.GUID);
			
		} else {
			// Team counts outside one to six add nothing, so for example zero or seven teams
			// returns an empty array after this error.
			Debug.LogError("No team pairings specified for " + numOfTeams + " teams");
		}
		
		Debug.Log("Setting up " + teamGUIDList.Count + " new teams for raceMode " + raceMode.displayName);
		// With three teams the result has length 3.
		return teamGUIDList.ToArray();
	}}
