using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName="Trails/TrackSettings")]
public class TrackSettings : TrailsSettingsBase
{
	[Header("General")]
	public string displayName;
	public string GUID;
	public Sprite displayIcon;
	public Sprite displayNameBgImage;
	public Sprite loadingScreenBackground;

	// Asset Bundles
	[Header("Asset Bundles")]
	public string[] assetBundlesToLoad;

	// Scenes - these are asset references
	[Header("Scene References")]
	public string gameplayScene;
	public string[] cosmeticScenes;
	public string lightingScene;
	public string[] audioScenes;
	public string[] frontendScenes;
	

	// These folders are used when the game isn't bundled, it should match the locations of all the track scenes
	public static string[] trackSceneLocationFolders =
	{
		"Assets/AssetBundlesLoose/Tracks/EndlessForest",
		"Assets/AssetBundlesLoose/Tracks/Metropolis",
		"Assets/AssetBundlesLoose/Tracks/Wastelands",
		"Assets/AssetsThatCantBeBundled/Tracks/EndlessForest",
		"Assets/AssetsThatCantBeBundled/Tracks/Metropolis",
		"Assets/AssetsThatCantBeBundled/Tracks/Wastelands"
	};

	protected override void ValidateReferences()
	{
	}

	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		yield break;
	}
}
