/*
 * Holds the minimum speed for rubber banding to apply, plus arrays of extra AI thrust, both for
 * catching up with humans and per lap. It also defines the AIDifficulty levels that race events
 * choose from.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName="Trails/RubberBandingSettings")]
public class RubberBandingSettings : TrailsSettingsBase
{
	[Header("General")]
	public float minimumSpeedForRubberBandingToBeInEffect;

	[Header("AI Rubber Banding - Human catch-up")]
	public float[] aiRubberBanding_HumanCatchUp_MaxExtraThrust;
	
	[Header("AI Rubber Banding - Lap-based")]
	public float[] aiRubberBanding_LapBased_ExtraThrustPerLap;

	/// <summary>
	/// Stored as uint, so a lap cap cannot be negative.
	/// </summary>
	public uint[] aiRubberBanding_LapBased_MaxNumOfLapsWorthOfThrustToApply;

	/// <summary>
	/// Five levels, VeryEasy to VeryHard. RaceEvent stores one of them for each event.
	/// </summary>
	public enum AIDifficulty
	{
		VeryEasy,
		Easy,
		Medium,
		Hard,
		VeryHard,
	}

	protected override void ValidateReferences() 
	{
	}
		
	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		yield break;
	}

}
