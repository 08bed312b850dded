/*
 * Describes a tournament as an asset holding an array of race events. Each event names a track,
 * race mode, lap count and AI difficulty, along with its racer slots, three victory conditions
 * with target values, and lists of story dialogue shown before and after the race. StoryDialogue
 * and TournamentRacerSlot are serializable records edited inside each event. GetPlayerRacer finds
 * the slot the player drives.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;
using System.Collections.Generic;

[Serializable]
public class StoryDialogue
{
	public enum StoryDialogEmotion
	{
		Ready,
		Winning,
		Losing,
		Confident,
		Nervous,
		Thoughtful,
		Silent,
	}

	public enum StoryDialogScreenPosition
	{
		Top,
		Bottom,
	}

	public StoryDialogEmotion emotion;
	public CharacterProfile character;

	[Tooltip("Controls text colour. Set to -1 to use plain old white.")]
	public string dialogue;

	public StoryDialogScreenPosition screenPosition;

	public bool shouldClearScreenOfOtherCharacters = false;
}

[Serializable]
public class RaceEvent
{
	public TrackSettings track;

	public RaceMode raceMode;

	public bool isMirrored = false;

	public bool isReversed = false;

	public bool isInfiniteRace = false;

	public uint numOfLaps;

	[Tooltip("Skips some pre and post-race UI screens. Usually used for tutorial modes")]
	public bool doCondensedUIFlow = false;

	[Tooltip("Hides some in-game UI elements. Usually used for tutorial modes")]
	public bool useCondensedMidRaceUI = false;

	[Tooltip("This will instantly finish the race as soon as the player completes all race objectives. Usually used for tutorial modes.")]
	public bool autoFinishWhenAllObjectivesAreComplete = false;

	[Tooltip("This will show each objective one at a time as they are completed")]
	public bool unlockObjectivesOneAtATime = false;
	
	public RubberBandingSettings.AIDifficulty aiDifficulty;
	
	public TournamentRacerSlot[] racers;

	/// <summary>
	/// FormerlySerializedAs loads data saved under the bronze, silver and gold names into slots 0,
	/// 1 and 2, in that order, for both the conditions and their target values.
	/// </summary>
	[FormerlySerializedAs("bronzeVictoryCondition")]
	public RaceEventVictoryCondition victoryCondition0;

	[FormerlySerializedAs("bronzeTargetValue")]
	public float victoryCondition0TargetValue;
	
	[FormerlySerializedAs("silverVictoryCondition")]
	public RaceEventVictoryCondition victoryCondition1;
	
	[FormerlySerializedAs("silverTargetValue")]
	public float victoryCondition1TargetValue;

	[FormerlySerializedAs("goldVictoryCondition")]
	public RaceEventVictoryCondition victoryCondition2;
	
	[FormerlySerializedAs("goldTargetValue")]
	public float victoryCondition2TargetValue;

	public bool canProceedWithoutAchievingAnyObjectives = false;
	
	public StoryDialogueDisplayType displayType;
	
	public List<StoryDialogue> preRaceDialogues;
	public List<StoryDialogue> postRaceDialogues;
	public List<StoryDialogue> postRaceDialoguesWin;
	public List<StoryDialogue> postRaceDialoguesLose;

	/// <summary>
	/// Returns the first slot with isPlayer set, scanning in array order. If no slot matches, it
	/// logs an error and returns null. racers and each of its entries must be non-null, since each
	/// one is dereferenced.
	/// </summary>
	public TournamentRacerSlot GetPlayerRacer()
	{
		for( int i = 0; i < racers.Length; i++ )
		{
			if( racers[ i ].isPlayer )
			{
				return racers[ i ];
			}
		}
		
		Debug.LogError( "Could not find player character in tournament race event" );
		
		return null;
	}
}



[Serializable]
public class TournamentRacerSlot
{
	public CharacterProfile character;
	public int teamIndex;
	public bool isPlayer;
}



[CreateAssetMenuAttribute(menuName="Trails/TournamentSettings")]
public class TournamentSettings : ScriptableObject
{
	public string displayName;
	public string GUID; 
	public Sprite headerSprite;

	/// <summary>
	/// Each RaceEvent is a plain serializable object stored inside this asset, not a separate
	/// asset, and is kept in array order.
	/// </summary>
	public RaceEvent[] events;
	public bool playerCanPickAnyCharacter = false;
}
