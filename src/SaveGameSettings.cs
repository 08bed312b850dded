/*
 * Collects the storage key names under which saved progress and player options are kept, from the
 * save data version and trophies through display and audio settings to matchmaking region, keeping
 * them in one asset. No bundle assets are needed, so the link coroutine ends immediately.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName="Trails/SaveGameSettings")]
public class SaveGameSettings : TrailsSettingsBase
{
	/// <summary>
	/// Renaming a key in an existing asset means values saved under the old key are no longer found
	/// under the new one.
	/// </summary>
	public string keyForSaveDataVersion;
	public string keyForTournamentTrophyAchieved;
	public string keyForGoldTournamentTokenAchieved;
	public string keyForMatchmakingXP;
	public string keyForScreenResolutionWidth;
	public string keyForScreenResolutionHeight;
	public string keyForScreenRefreshRate;
	public string keyForGraphicsQuality;
	public string keyForRunInWindowedMode;
	public string keyForSfxVolume;
	public string keyForMusicVolume;
	public string keyForVoiceCommsVolume;
	public string keyForCrossPlatformPlayType;
	public string keyForMatchmakingRegion;
		
	protected override void ValidateReferences()
	{
	}

	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		yield break;
	}
		
}
