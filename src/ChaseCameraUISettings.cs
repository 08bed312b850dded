/*
 * In-race UI tuning asset: prefabs for a single view and for two- and three-way split screen,
 * sprite sets for the boost-level and trail-bar widgets, and timings, scales and screen clamps for
 * the other widgets. Its loading coroutine first fills empty prefab slots from the "prefabs"
 * bundle. It then walks the four slots of each sprite array and loads only the empty ones from
 * "uitextures/ingame", one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName="Trails/ChaseCameraUISettings")]
public class ChaseCameraUISettings : TrailsSettingsBase
{
	[Header("Prefabs")]
	public ChaseCameraUI chaseCameraUIPrefab;
	public ChaseCameraUI chaseCameraUIPrefabSplitscreen2;
	public ChaseCameraUI chaseCameraUIPrefabSplitscreen3;

	[Header("General")]
	[Tooltip("How frequently should the in-game UI update itself (in seconds)?")]
	public float uiUpdateRate;

	[Header("Boost Level Widget")]
	public Sprite[] boostLevelFill;
	public Sprite[] boostLevelBg;
	public Sprite[] boostIcon;

	public float boostLevelWidgetBounceScale;
	public float boostLevelWidgetBounceScaleSpeed;

	[Header("Trail Bar Widget")]
	public Sprite[] trailBarNotches;
	public float timeBeforeTutorialPaintInfoDisappears;
   
	[Header("Race Position Widget")]
	public float racePositionChangeScale;
	public float timeBetweenRacePositionWidgetRefreshes;

	[Header("Lap Complete Widget")]
	public Vector2 lapCompleteWidgetCurrentTeamIndicatorIconOffset;
	public float lapCompleteWidgetTimeBetweenPages;

	[Header("RaceCar Widget")]
	public Vector3 raceCarWidgetPositionOffset;
	public float raceCarWidgetMinDistance;
	public float raceCarWidgetMaxDistance;
	public bool raceCarWidgetAlwaysShowNextPlayer;

	/// <summary>
	/// Each clamp is a min/max pair settable between -1 and 2.
	/// </summary>
	[MinMaxRange(-1,2)]
	public MinMaxRange raceCarWidgetScreenClampX;

	[MinMaxRange(-1,2)]
	public MinMaxRange raceCarWidgetScreenClampY;

	public AnimationCurve rearIndicatorScaleCurve;
	public AnimationCurve rearIndicatorAlphaCurve;

	[Header("Race Points Earned Widget")]
	public float racePointsEarnedFadeOutSpeed;
	public float cancelledPointsShakeDuration;
	public float pointsCrossOutSpeed;

	[Header("Race Points Widget")]
	public float racePointsBankedLabelScale;

	[Header("Tournament Targets Widget")]
	public float timeBetweenTournamentTargetWidgetRefreshes;
	public float timeBetweenTournamentTargetWidgetAudioPlays;

	[Header("Rear Indicator Widget")]
	public float rearIndicatorMaxDistance = 50.0f;
	public float rearIndicatorScaleBoost = 1.5f;

	// Asset reference management
	protected override void ValidateReferences() {
	}

	protected override IEnumerator LinkReferencesFromAssetBundles() {
		Debug.Log("Loading asset references for ChaseCameraUISettings");

		// Prefabs load as GameObjects, and only their ChaseCameraUI component is kept.
		if(!chaseCameraUIPrefab)				{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("prefabs", "ChaseCameraUI", delegate(GameObject result) { chaseCameraUIPrefab = result.GetComponent<ChaseCameraUI>(); } ));}
		if(!chaseCameraUIPrefabSplitscreen2)	{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("prefabs", "ChaseCameraUISplitscreen2", delegate(GameObject result) { chaseCameraUIPrefabSplitscreen2 = result.GetComponent<ChaseCameraUI>(); } ));}
		if(!chaseCameraUIPrefabSplitscreen3)	{ yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<GameObject>("prefabs", "ChaseCameraUISplitscreen3", delegate(GameObject result) { chaseCameraUIPrefabSplitscreen3 = result.GetComponent<ChaseCameraUI>(); } ));}

		// Slots 0–2 use numbered names and slot 3 uses the Max name; index 1 loads
		// "BoostLevel1_Fill" and index 3 loads "BoostLevelMax_Fill". The delegate captures the
		// shared loop variable, so it depends on the yield waiting for the load to finish before
		// boostIndex advances.
		for(int boostIndex = 0; boostIndex < 4; boostIndex++) {
			if(boostLevelFill[boostIndex])		continue;
			string assetName = boostIndex < 3 ? "BoostLevel" + boostIndex + "_Fill" : "BoostLevelMax_Fill";
			yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<Sprite>("uitextures/ingame", assetName, delegate(Sprite result) { boostLevelFill[boostIndex] = result; } ));
		}

		for(int boostIndex = 0; boostIndex < 4; boostIndex++) {
			if(boostLevelBg[boostIndex])		continue;
			string assetName = boostIndex < 3 ? "BoostLevel" + boostIndex + "_Bg" : "BoostLevelMax_Bg";
			yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<Sprite>("uitextures/ingame", assetName, delegate(Sprite result) { boostLevelBg[boostIndex] = result; } ));
		}

		for(int boostIndex = 0; boostIndex < 4; boostIndex++) {
			if(boostIcon[boostIndex])		continue;
			// Slots 0–2 all load the same "BoostLevel_Icon" sprite; only slot 3 gets
			// "BoostLevel_Icon_Max".
			string assetName = boostIndex < 3 ? "BoostLevel_Icon" : "BoostLevel_Icon_Max";
			yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<Sprite>("uitextures/ingame", assetName, delegate(Sprite result) { boostIcon[boostIndex] = result; } ));
		}
        	
		for(int barIndex = 0; barIndex < 4; barIndex++) {
			if(trailBarNotches[barIndex])		continue;
			// Names are one-based: slot 0 loads "trailBarNotches1" and slot 3 loads
			// "trailBarNotches4".
			string assetName = "trailBarNotches" + (barIndex + 1);
			yield return LoadingController.instance.StartCoroutine(LoadingController.instance.LoadAssetFromBundle<Sprite>("uitextures/ingame", assetName, delegate(Sprite result) { trailBarNotches[barIndex] = result; } ));
		}
	}	
}
