/*
 * Stores the hover and magnetism tuning for cars as a Unity asset, with no logic of its own and no
 * bundle references to load.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Trails/RaceCarMagnetismSettings")]
public class RaceCarMagnetismSettings : TrailsSettingsBase
{
    [Header("Magnetism")]
    public float magneticForceToStickToTrack;
    public float magneticForceToRepulseFromTrack;
    public float magneticForceDampingCoeffC;
    public float magneticForceDampingCoeffK;
    public float magneticForceOrientationCoeffC;
    public float magneticForceOrientationCoeffK;
    public float hoverHeightAboveTrack;
    public float hoverHeightAboveTrackMaxLimit;
    public float magnetiseHeightAboveTrack;
    public float magnetRotationStrengthPitch;
    public float magnetRotationStrengthRoll;
    /// <summary>
    /// These initializers only seed newly created assets. Values already serialized in an existing
    /// asset override them.
    /// </summary>
    public float inAirPitchScale = 0.5f;
    public float inAirPitchControl = 15f;

    protected override void ValidateReferences()
    {
    }

    protected override IEnumerator LinkReferencesFromAssetBundles()
    {
        // Ends at once, because there is nothing to load from bundles.
        yield break;
    }
}
