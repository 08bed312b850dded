/*
 * Describes one graphics quality preset: culling distances, a name, graphics tier, shader LOD, far
 * clip plane, a switch for each screen effect, terrain drawing scales, and quality levels for
 * lights, particles and detail. Its defaults turn every effect on and set the Quality fields to
 * VeryHigh.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A serializable group embedded in each preset. Drawing is on by default, and both distance scales
/// start at 1, which leaves the distances unscaled.
/// </summary>
[System.Serializable]
public class TerrainQuality
{
	public bool draw = true;
	public float detailDistanceScale = 1f;
	public float treeDistanceScale = 1f;
}

[CreateAssetMenu(menuName="Trails/TrailsQualitySettings")]
public class TrailsQualitySettings : ScriptableObject
{
	[Range(50, 2000)]
	public float environmentDetailLayerCullingDistance;
	[Range(50, 2000)]
	public float cosmeticBarrierLayerCullingDistance;

	public string qualityName = "ArtTarget";
	public GraphicsTier graphicsTier = GraphicsTier.Tier3;
	public int shaderLod = int.MaxValue;
	public float farClipPlane = 3200f;

	public bool fxEdgeDetection = true;
	public bool fxEdgeDetailOutliner = true;
	public bool fxScreenOverlay = true;
	public bool fxAmbientOcclusion = true;
	public bool fxSunShafts = true;
	public bool fxTrailsAberrations = true;
	public bool fxLensAberrations = true;
	public bool fxFXAA = true;
	public bool fxDepthOfField = true;
	public bool fxFog = true;
	public bool fxMotionBlur = true;
	public bool fxBloom = true;
	public bool fxVignette = true;

	/// <summary>
	/// Initialised inline so a freshly created preset already has a TerrainQuality with those
	/// defaults.
	/// </summary>
	public TerrainQuality terrainQuality = new TerrainQuality();
	public Quality lightQuality = Quality.VeryHigh;
	public Quality particleQuality = Quality.VeryHigh;
	public Quality detailLevel = Quality.VeryHigh;
	public bool raceCarLights = true;
	public bool raceCarParticles = true;
	public bool reflections = true;
}
