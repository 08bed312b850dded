/*
 * Settings for staggering a car: its maximum time, steering dampening and spin count, whether it
 * clears the paint supply, and how long boosting on enemy trail takes to cause it. No bundle
 * assets are linked.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(menuName="Trails/RaceCarStaggerSettings")]
public class RaceCarStaggerSettings : TrailsSettingsBase {
	
	[Header("Parameters")]
	public float staggerMaximumTime;
	public bool showStaggerSparksWhenDrivingOnEnemyPaint;

	[Range(0, 1)]
	public float staggerSteeringDampening;

	public int numOfSpinsDuringStagger;

	public bool gettingStaggeredClearsPaintSupply;

	public bool isStaggerEnabled;

	public float timeSpentBoostingOnEnemyTrailBeforeStaggerOccurs;

	protected override void ValidateReferences()
	{
	}

	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		yield break;
	}
		
}
