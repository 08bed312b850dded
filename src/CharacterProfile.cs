/*
 * Character profile asset holding display text, portrait and body-shot sprites for each mood,
 * audio effects for each mood, and the GUID of its linked race car. Static helpers search the
 * profile arrays on TrailsSettings.game by GUID, by position or by stable hash of the GUID. They
 * can also map a GUID to its position in characterProfiles, which
 * getCharacterProfileFromLocalIndex turns back into a profile. For player-controlled characters,
 * the loading coroutine fills any empty effect slot from the "characters" bundle, one load after
 * another, using asset names built from the GUID.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName="Trails/CharacterProfile")]
public class CharacterProfile : TrailsSettingsBase
{
	// Character info
	[Header("Assets")]
	public bool isPlayerControlledCharacter;
	public string displayName;
	public string displayHeaderText;
	public string displayDetailText;
	/// <summary>
	/// Every lookup below matches this exactly and case-sensitively; LinkReferencesFromAssetBundles
	/// also strips "char_" from it to build effect asset names.
	/// </summary>
	public string GUID;
	public Color uiColour;

	// Portraits
	[FormerlySerializedAs("infoCardImage")]
	public Sprite cardIdle;

	[FormerlySerializedAs("iconImage")]
	public Sprite iconIdle;

	[FormerlySerializedAs("fullPoseImage")]
	public Sprite bodyShotIdle;
	public Sprite bodyShotWinning;
	public Sprite bodyShotLosing;

	public Sprite inGameIconIdle;

	public Sprite portraitReady;
	public Sprite portraitWinning;
	public Sprite portraitLosing;
	public Sprite portraitConfident;
	public Sprite portraitNervous;
	public Sprite portraitThoughtful;

	// Media assets
	[HeaderAttribute("Linkage")]
	public string raceCarGUID;

	// Audio Effects
	[Header("Audio")]
	[FormerlySerializedAs("greetingEffect")]
	public EffectConfig readyEffect;
	public EffectConfig winningEffect;
	public EffectConfig losingEffect;
	public EffectConfig confidentEffect;
	public EffectConfig nervousEffect;
	public EffectConfig thoughtfulEffect;

	/// <summary>
	/// Searches the playable characterProfiles first, then narrativeProfiles, so if both hold the
	/// same GUID the playable one wins. Null slots are skipped. A null GUID returns null without a
	/// warning, while an unknown GUID logs a warning and returns null.
	/// </summary>
	public static CharacterProfile getCharacterProfileWithGUID(string characterGUID)
	{
		if(characterGUID == null) return null;

		for(int characterIndex = 0, characterCount = TrailsSettings.game.characterProfiles.Length; characterIndex < characterCount; characterIndex++)
		{
			CharacterProfile characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
			if(characterProfile == null)
			{
				continue;
			}

			if(characterProfile.GUID == characterGUID)
			{
				return characterProfile;
			}
		}

		// Try checking for narrative characters too
		for(int characterIndex = 0, characterCount = TrailsSettings.game.narrativeProfiles.Length; characterIndex < characterCount; characterIndex++)
		{
			CharacterProfile characterProfile = TrailsSettings.game.narrativeProfiles[characterIndex];
			if(characterProfile == null)
			{
				continue;
			}

			if(characterProfile.GUID == characterGUID)
			{
				return characterProfile;
			}
		}

		Debug.LogWarning("Could not find CharacterProfile for characterIdentifier " + characterGUID);
		return null;
	}

	/// <summary>
	/// Reads only characterProfiles, so narrative profiles have no local index. An out-of-range
	/// index logs an error and an empty slot logs a message, and both return null.
	/// </summary>
	public static CharacterProfile getCharacterProfileFromLocalIndex(int characterIndex)
	{
		if(characterIndex < 0 || characterIndex >= TrailsSettings.game.characterProfiles.Length)
		{
			Debug.LogError("Cannot find character profile, index is invalid: " + characterIndex);
			return null;
		}

		CharacterProfile characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
		if(characterProfile == null)
		{
			Debug.Log("Could not find valid character profile at index: " + characterIndex);
			return null;
		}

		return characterProfile;
	}

	/// <summary>
	/// Inverse of getCharacterProfileFromLocalIndex: returns the first position in
	/// characterProfiles whose GUID matches, or -1 for a null or empty GUID or for no match.
	/// Narrative profiles are not searched, so a narrative GUID yields -1 even though
	/// getCharacterProfileWithGUID finds it.
	/// </summary>
	public static int getCharacterLocalIndexFromGUID(string characterGUID)
	{
		if (string.IsNullOrEmpty(characterGUID))
		{
			Debug.LogWarning("Could not find local character index - no characterGUID supplied");
			return -1;
		}

		for(int characterIndex = 0, characterCount = TrailsSettings.game.characterProfiles.Length; characterIndex < characterCount; characterIndex++)
		{
			CharacterProfile characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
			if(characterProfile == null)
			{
				continue;
			}

			if(characterProfile.GUID == characterGUID)
			{
				return characterIndex;
			}
		}

		Debug.LogWarning("Could not convert characterIdentifier '" + characterGUID + "' to local index");
		return -1;
	}
		
	/// <summary>
	/// Compares GetStableHashCode of each playable profile's GUID with the given value and returns
	/// the first match, so two GUIDs with the same hash resolve to the earlier entry; with no match
	/// it logs an error and returns null.
	/// </summary>
	public static CharacterProfile getCharacterProfileWithHashCode(int hashCode)
	{
		for(int characterIndex = 0; characterIndex < TrailsSettings.game.characterProfiles.Length; characterIndex++)
		{
			CharacterProfile characterProfile = TrailsSettings.game.characterProfiles[characterIndex];
			if(characterProfile.GUID.GetStableHashCode() == hashCode)
			{
				return characterProfile;
			}
		}

		Debug.LogError("Could not find CharacterProfile with has code " + hashCode);
		return null;
	}

	// Get-ters
	public RaceCarProfile carProfile { 
		get {
			return RaceCarProfile.getRaceCarProfileWithGUID(raceCarGUID);
		}
	}

	// Asset reference management
	protected override void ValidateReferences() {
		if (!isPlayerControlledCharacter)
			return;
	}

	protected override IEnumerator LinkReferencesFromAssetBundles() {
		string bundleName = isPlayerControlledCharacter ? "characters" : "narrativecharacters";
		// For a GUID such as "char_fox" the postfix is "fox", giving asset names like
		// "fx_character_ready_fox"; a GUID without "char_" is used whole.
		string postfix = GUID.Replace("char_", string.Empty);

		// Non-player characters load nothing here, so their effect fields keep whatever the asset
		// already holds.
		if(isPlayerControlledCharacter)
		{
			// Each effect loads only when its field is empty. Each yield waits for the started
			// coroutine to finish before the next load begins, so loads run one at a time, and the
			// delegate writes the loaded EffectConfig into its field.
			string assetName;

			// effects
			if(!readyEffect)			{ assetName = "fx_character_ready_" + postfix;		yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { readyEffect = result; } )); }
			if(!winningEffect)			{ assetName = "fx_character_winning_" + postfix;	yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { winningEffect = result; } )); }
			if(!losingEffect)			{ assetName = "fx_character_losing_" + postfix;		yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { losingEffect = result; } )); }
			if(!confidentEffect)		{ assetName = "fx_character_confident_" + postfix;	yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { confidentEffect = result; } )); }
			if(!nervousEffect)			{ assetName = "fx_character_nervous_" + postfix;	yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { nervousEffect = result; } )); }
			if(!thoughtfulEffect)		{ assetName = "fx_character_thoughtful_" + postfix;	yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<EffectConfig>(bundleName, assetName, delegate(EffectConfig result) { thoughtfulEffect = result; } )); }
		}
	}
}
