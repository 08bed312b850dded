/*
 * Tuning for spark effects: the global limits on bars, mesh size and spark size, weights for each
 * speed input, the lifetime base, and per-collision emission amounts. The field initialisers give
 * the defaults for a new asset. The link coroutine loads the spark texture from the textures
 * bundle when none is assigned.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName="Trails/SparksSettings")]
public class SparksSettings : TrailsSettingsBase {

	public Texture2D defaultTexture;
	public float lifeTimeDistribution;

	[Header("Global spark settings")]
	public int numBars = 5;
	public int maxSparksPerMesh = 100;
	public float defaultTScale = 0.9f;
	public float defaultSize = 0.015f;
	public float defaultGravity = 0.1f;

	[Header("Spark speed inputs")]
	public float racecarSpeedInput = 1.0f;
	public float collisionNormalSpeedInput = 1.0f;
	public float randomSpeedInput = 1.0f;
	public float verticalSpeedInput = 20.0f;

	[Header("Random Distribution")]
	public float lifeTimeBase = 0.1f;

	[Header("Spark amounts per collision")]
	public int maxSparksPerCollision = 20;
	public float minCollisionEmitSpeed = 10f;
	public float maxCollisionEmitSpeed = 100f;
		
	protected override void ValidateReferences()
	{
	}

	/// <summary>
	/// Logs first, then loads only when defaultTexture is missing. The yield waits for the load,
	/// and the delegate stores the loaded texture.
	/// </summary>
	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		Debug.Log( "Loading asset references for SparksSettings" );
		
		
		if( !defaultTexture )
		{
			yield return LoadingController.instance.StartCoroutine( LoadingController.instance.LoadAssetFromBundle<Texture2D>(
				"textures",
				"spark",
				delegate ( Texture2D result ) { defaultTexture = result; } 
			) );
		}
	}
}
