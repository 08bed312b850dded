/*
 * Holds the tuning for painting the track, for the paint bar's drain and recharge, and for the
 * shockwave and puck attacks, as an asset made from the editor's Create menu. Other code reads the
 * public fields. The only logic is the asset-bundle hook, which loads the puck prefab when none
 * was assigned in the editor. That load runs as a coroutine through LoadingController, so
 * puckPrefab is filled in only after the coroutine has finished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName="Trails/RaceCarTrailSettings")]
public class RaceCarPaintingSettings : TrailsSettingsBase
{
	[Tooltip("How fast the trail paint should be used up when the user is painting the track")]
	public float paintDrainSpeed;

	[Tooltip("How fast should the trail bar recharge?")]
	public float paintRechargeSpeed;

	/// <summary>
	/// FormerlySerializedAs lets assets saved under the old field name load their value into this
	/// field. Without it, existing assets would fall back to the default value.
	/// </summary>
	[Tooltip("Should the trail bar recharge whilst driving on friendly trails?")] 
	[FormerlySerializedAs("shouldTrailRechargeOnFriendlyTrails")]
	public bool shouldPaintRechargeOnFriendlyTrails;

	[Tooltip("Should the trail bar recharge whilst driving on enemy trails?")] 
	[FormerlySerializedAs("shouldTrailRechargeOnEnemyTrails")]
	public bool shouldPaintRechargeOnEnemyTrails;

	[Tooltip("Should the trail bar recharge whilst driving on unpainted track?")] 
	[FormerlySerializedAs("shouldTrailRechargeOnUnpaintedTrack")]
	public bool shouldPaintRechargeOnUnpaintedTrack;

	[Tooltip("Should the trail bar drain whilst driving on enemy trails?")]
	public bool shouldPaintDrainOnEnemyTrails;

	[Tooltip("How fast the trail paint should be used up when the user is driving on an enemy trail")]
	public float paintDrainSpeedOnEnemyTrails;

	/// <summary>
	/// Range only bounds the inspector slider, here 50–250 and 0–1 below. Values set from code are
	/// not clamped by it.
	/// </summary>
	[Tooltip("How wide is the trail?")]
	[Range(50, 250)] 
	public float trailRadius;

	[Tooltip("How much trail paint is in the car's stash at the beginning of the race?")]
	[Range(0, 1)]
	[FormerlySerializedAs("startingTrailBar")]
	public float startingPaintAmount;

	[Tooltip("How long is the delay at the start of the race before paint starts recharging?")]
	public float delayBeforePaintRechargesAtStartOfRace;

	[Tooltip("How long is the delay before the trail bar starts recharging after draining")]
	[FormerlySerializedAs("delayBeforeTrailRechargeBegins")]
	public float delayBeforePaintRechargeBegins; 

	public float delayBeforePaintRechargeBeginsAfterDrivingOnEnemyTrail; 

	public float delayBeforePaintRechargeBeginsAfterFiringPuck;
	
	public float delayBeforePaintRechargeBeginsAfterFiringShockwave; 
	public float delayAfterPaintingBeforePaintingIsAvailableAgain; 

	public bool canPaintOverEnemyPaint;
	public bool paintingOnEnemyTrailCausesStagger;
	
	public bool doesPaintAutoRefill;
	public bool doesPaintRefillOnLapFinish;

	/// <summary>
	/// shockwavePrefab has no bundle fallback in this class, unlike puckPrefab, so it is whatever
	/// the asset holds.
	/// </summary>
	[Header("Shockwave")]
	public bool shockwaveEnabled;
	public PaintShockwave shockwavePrefab;
	public float shockwaveRadius;
	public float shockwaveHeight;
	public float shockwaveExpandSpeed;
	public float shockwaveAlpha;
	public BoostLevel shockwaveFriendlyBoostLevel;
	public float shockwaveFriendlyBoostDuration;
	public float shockwavePushForce;
	public float shockwavePaintRadius;
	public bool shockwaveShouldPaintTrack;

	public bool shockwaveShouldStaggerEnemyCars; 
	public bool shockwaveShouldBoostFriendlyCars; 
	public bool shockwaveShouldRechargeFriendlyCarsPaint;
	public bool shockwaveShouldDrainEnemyCarsPaint;
	public bool canShockwavesDestroyEnemyPucks;

	public bool mustHaveFullPaintBarToFireShockwave;
	public bool paintingBackwardsIsDefenceAgainstShockwaves;

	[Header("Puck")]
	public bool puckEnabled;
	public bool raycastDebuggingEnabled;
	public bool puckShootingBackwardsEnabled;
	
	public int puckPainterAllowance;
	
	public PaintPuck puckPrefab;
	public float puckRadius;
	public float puckCollisionRadius; 
	public float puckHeight;
	public float puckAlpha;
	public float puckPaintRadius;
	public float puckMovementSpeed;
	public float puckHeightAboveGround;
	public float puckGroundTestDistance;
	public LayerMask puckLayerMask;
	public float puckPushForce;
	public float puckLifetime;
	public float puckMaxDistance;
	public DimensionConstant puckDimensionConstant;

	// This is a multipler used to increase the raidus when a puck and shockwave collide for a fancy effect
	public float puckCollisionShockwaveRadiusMultiplier;

	public BoostLevel puckFriendlyBoostLevel;
	public float puckFriendlyBoostDuration;
	public bool puckShouldPaintTrack;
	public bool puckShouldStaggerEnemyCars; 
	public bool puckShouldBoostFriendlyCars; 
	public bool puckShouldRechargeFriendlyCarsPaint;
	public bool puckShouldDrainEnemyCarsPaint; 
	public bool puckShouldDrainEnemyCarsBoostLevel;
	public bool puckShouldPassThroughFriendlyCars; 
	public bool puckShouldPassThroughEnemyCars;

	public bool mustHaveFullPaintBarToFirePuck;
	public bool paintingBackwardsIsDefenceAgainstPucks;
		
	protected override void ValidateReferences()
	{
	}

	/// <summary>
	/// Coroutine run during loading. When puckPrefab is empty, it asks LoadingController to load
	/// the PaintPuck GameObject from the prefabs bundle and waits for that load before it finishes.
	/// </summary>
	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		// Unity's bool conversion treats both an unassigned and a destroyed object as missing, so
		// either case triggers the bundle load. A prefab assigned in the editor skips it.
		if( !puckPrefab )
		{
			// Yielding the started coroutine makes this method wait until the load completes. When
			// the delegate gets the loaded object, it takes that object's PaintPuck component. If
			// there is none, puckPrefab stays null and a later call will try loading again.
			yield return LoadingController.instance.StartCoroutine( LoadingController.instance.LoadAssetFromBundle<GameObject>(
				"prefabs",
				"PaintPuck",
				delegate ( GameObject result ) { puckPrefab = result.GetComponent<PaintPuck>(); } 
			) );
		}
	}
}
