/*
 * Describes one selectable race car: its GUID, its menu text and 0–4 stat ratings for display, its
 * paint drain and boost fill multipliers, and its rigidbody mass, turning and roll values. The
 * static lookup finds a profile by GUID in TrailsSettings.game.raceCarProfiles.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Trails/RaceCarProfile")]
public class RaceCarProfile : ScriptableObject
{
    // General
    [Header("General")]

    public string GUID;
	public string displayName;
    public string displayDescriptor;

	[Range(0,4)]
	public int displayPaintingStats;

	[Range(0,4)]
	public int displayBoostingStats;

	[Range(0,4)]
	public int displayHandlingStats;

	public Sprite tournamentConfirmScreen_displayImage;
	
	// Painting
	[Header("Painting")]
	[Range(0, 3)]
	public float paintingDrainSpeedMultiplier;

	// Boosting
	[Header("Boosting")]
	[Range(0,3)] 
	public float boostingFillSpeedMultiplier;

	// Physics
	[Header("Physics")]
	[Range(500, 1500)] 
	public float rigidbodyMass;

	public float npTurningTorque;

	public float npDriftTurningTorque;

	public float npDriftLateralDrag;

    [Tooltip("The maximum amount of lateral roll of the car as it leans into turns")]
	public float turnRollMaxAngle;

	/// <summary>
	/// Linear scan in array order, so with duplicate GUIDs the first match wins and null entries
	/// are skipped. A null GUID returns null at once without a warning. An unmatched GUID logs a
	/// warning and returns null.
	/// </summary>
	public static RaceCarProfile getRaceCarProfileWithGUID( string raceCarGUID )
	{
		if( raceCarGUID == null )
		{
			return null;
		}
		
		for( int i = 0; i < TrailsSettings.game.raceCarProfiles.Length; i++ )
		{
			RaceCarProfile profile = TrailsSettings.game.raceCarProfiles[i];

			if( profile != null && profile.GUID == raceCarGUID )
			{
				return profile;
			}
		}
		
		Debug.LogWarning( "Could not find RaceCarProfile with GUID " + raceCarGUID );
		return null;
	}
}
