/*
 * Game type choice; NotSet is -1, so TournamentMode starts at 0.
 */
using UnityEngine;

public enum GameTypeSelection
{
	NotSet = -1,
	TournamentMode = 0,
	CustomRace,
	OnlineRace,
}
