/*
 * Timing values for respawning cars: how often checks run, the minimum gap between player
 * respawns, how long a car may stay off track before a volume or gravity respawn, and how AI
 * progress is judged. No assets are linked, so the coroutine ends at once.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName="Trails/RaceCarRespawnSettings")]
public class RaceCarRespawnSettings : TrailsSettingsBase {
	
    [Header("Respawning general")]
	public float timeBetweenRespawnChecks;

	[Header("Player Respawn")]
	public float minimumTimeBetweenPlayerRespawns;

	[Header("Volume")]
	public float timeOffTrackBeforeCarVolumeRespawns;

	[Header("Gravity")]
	public float timeOffTrackBeforeCarGravityRespawns;
	
	[Header("AI Progress")]
	public float timeBetweenAIProgressChecks;
	public float minimumProgressRequiredSinceLastCheck;
	
	protected override void ValidateReferences()
	{
	}

	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		yield break;
	}
		
}
