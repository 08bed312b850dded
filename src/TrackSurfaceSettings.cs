/*
 * Material and LED settings for the track surface: glossiness and metallic values for glass, rims
 * and dirt, transition time, LED count and appearance, emission bleed, textures and icon
 * scrolling. The link coroutine supplies a fallback advert Animator from the tracks/shared bundle
 * when the adverts array is empty or its first entry is missing.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenuAttribute(menuName="Trails/TrackSurfaceSettings")]
public class TrackSurfaceSettings : TrailsSettingsBase
{
	[Header("General")]
	[Range(0,1)] 
	public float GlassGlossiness;
	
	[Range(0,1)] 
	public float GlassMetallic;
	
	[Range(0,1)] 
	public float RimGlossiness;
	
	[Range(0,1)] 
	public float RimMetallic;
	
	[Range(0,1)] 
	public float DirtGlossiness;
	
	[Range(0,1)] 
	public float DirtMetallic;

	[Header("Transition")]
	[Range(0, 10)] 
	public float TransitionTime;

	[Header("LEDs")]
	[Range(1, 20)] 
	public int LedsPerHexagon;

	[Header("Emission balance")]
	// How much does the emission affect the albedo
	public float EmissionToAlbedoBleed;

	[Header("Textures")]
	public Texture2D DetailMask;
	public Texture2D BumpMap;
	public Texture2D Icons;

	[Header("Adverts")]
	public Animator[] trackSurfaceAdverts;


	[Range(0,2)]
	public float LedBaseSize = 0.4f;

	public Color LedBaseColor = Color.grey;

	[Range(0,2)]
	public float LedCoronaSize = 0.8f;

	[Range(0,4)]
	public float LedBloom = 2f;

	[Header("Low detail LEDs")]
	public Color LowDetailLedBaseColor = Color.grey;
	public float LowDetailLedBrightness = 0.4f;

	public float EmissionScale = 1f;


	[Header("Icons")]
	public float IconTiling = 8f;
	public float IconScrollSpeed = 1f;
		
	protected override void ValidateReferences()
	{
	}

	protected override IEnumerator LinkReferencesFromAssetBundles()
	{
		Debug.Log( "Loading asset references for TrackSurfaceSettings" );
		
		// Only the first element is checked. A null array, an empty array or a missing first entry
		// each trigger the load, and entries after the first are not inspected.
		if( trackSurfaceAdverts == null || trackSurfaceAdverts.Length <= 0 || trackSurfaceAdverts[0] == null )
		{
			// When the delegate gets the loaded prefab, it replaces the whole array with one
			// element holding that prefab's Animator. That element is null if the prefab has no
			// Animator.
			yield return LoadingController.instance.StartCoroutine( LoadingController.instance.LoadAssetFromBundle<GameObject>(
				"tracks/shared",
				"TrackSurfaceAnimation_Advert0.prefab",
				delegate ( GameObject result ) { trackSurfaceAdverts = new Animator[] { result.GetComponent<Animator>() }; } 
			) );
		}
	}
}
