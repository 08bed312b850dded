/*
 * Finds the nearest point on tagged Curvy splines and turns it into a placement just above the
 * real track surface. The public search overloads cache each tag's objects during play mode, then
 * hand the array to a private scan that compares the nearest point of each spline and keeps the
 * closest. FindClosestSafeTrackTransform runs that search for the "TrackSpline" tag and linecasts
 * along the spline's up axis against the TrackSurface layer, so the result rests on collider
 * geometry rather than on the spline markers. wrapTFValue folds out-of-range TF values back into
 * 0..1.
 */
using UnityEngine;
using System.Collections.Generic;
using FluffyUnderware.Curvy;

public class TrackNavigationUtility
{
	/* CACHING CODE HERE */
	private static Dictionary<string, GameObject[]> splinesCache;

	/// <summary>
	/// Empties the cache so the next search for each tag queries the scene again. A cache that was
	/// never built stays null and is created by the next search.
	/// </summary>
	public static void ClearSplineCache()
	{
		if (splinesCache != null)
		{
			splinesCache.Clear();
		}
	}

    /// <summary>
    /// Function for retrieving the closest point on a spline track
    /// </summary>
    /// <returns>Segment of the spline closest to the players</returns>
    /// <param name="SplineObjectTag">Spline tag in which to search</param>
    /// <param name="SearchStartPoint">Object seeking out a new spline to start on</param>
    public static CurvySplineSegment FindClosestCurvySpline(string SplineObjectTag, Vector3 SearchStartPoint)
    {
		// The search details are discarded; only the nearest segment is returned.
		SplineSearchInfo searchInfo;
		return FindClosestCurvySpline(SplineObjectTag, SearchStartPoint, out searchInfo);
	}

	public static CurvySplineSegment FindClosestCurvySpline(string SplineObjectTag, Vector3 SearchStartPoint, out SplineSearchInfo splineInfo)
	{
		// Outside play mode the cache is replaced on every call, so edit-mode searches always
		// query the scene.
		if ((splinesCache == null) || (!Application.isPlaying))
		{
			splinesCache = new Dictionary<string, GameObject[]>();
		} else if (splinesCache.ContainsKey(SplineObjectTag))
		{
			return FindClosestCurvySpline(splinesCache[SplineObjectTag], SearchStartPoint, out splineInfo); ;
		}

		GameObject[] track_objects = GameObject.FindGameObjectsWithTag(SplineObjectTag);
		// Only non-empty results are cached, so a tag with no objects is queried again on every
		// call. The empty array still reaches the scan, which then returns null.
		if ((track_objects != null) && (track_objects.Length > 0))
		{
			splinesCache.Add(SplineObjectTag, track_objects);
		}

        return FindClosestCurvySpline(track_objects, SearchStartPoint, out splineInfo);
    }

	/// <summary>
	/// Linear scan over the given splines that keeps the one whose nearest point is closest in
	/// straight-line world distance to SearchStartPoint. Each object must carry a CurvySpline
	/// component.
	/// </summary>
	private static CurvySplineSegment FindClosestCurvySpline (GameObject[] Splines, Vector3 SearchStartPoint, out SplineSearchInfo splineInfo)
	{
		CurvySplineSegment NearestSegment = null;
		SplineSearchInfo new_info = new SplineSearchInfo();

		foreach (GameObject Spline in Splines) {
			
			CurvySpline Tspline = Spline.GetComponent<CurvySpline> ();

			// This TF is spline-wide. TFToSegment maps it to the control-point segment containing
			// it, and Interpolate gives the world position used for the distance.
			float SplineTF = Tspline.GetNearestPointTF (SearchStartPoint);

			CurvySplineSegment tempSeg = Tspline.TFToSegment (SplineTF);

			Vector3 pos = Tspline.Interpolate (SplineTF);

			float tdis = Vector3.Distance (SearchStartPoint, pos);

			// The strict comparison means that on equal distances the spline earlier in the array
			// wins.
			if (tdis < new_info.distanceToPointOnSpline) {

				new_info.distanceToPointOnSpline = tdis;
				new_info.tfOnSpline = SplineTF;
				new_info.distanceOnSpline = Tspline.TFToDistance(SplineTF);
				new_info.position = pos;
				new_info.nearestSegment = tempSeg;
				NearestSegment = tempSeg;
			}
		}

		// With no splines, this returns null and an info whose distanceToPointOnSpline is still
		// float.MaxValue.
		splineInfo = new_info;

		return NearestSegment;
	}
		
	/// <summary>
	/// Returns the nearest track segment and outputs a location HeightAboveTrack above the track
	/// surface, oriented along the segment. The outputs are assigned on every return path.
	/// </summary>
	public static CurvySplineSegment FindClosestSafeTrackTransform(Vector3 SearchStartPoint, float HeightAboveTrack, out Vector3 KindaSafeLocation, out Quaternion KindaSafeRotation)
	{

		CurvySplineSegment NearestTrackSpline = FindClosestCurvySpline ("TrackSpline", SearchStartPoint);

		// No track spline was found: lift the search point straight up by the requested height and
		// use no rotation.
		if (NearestTrackSpline == null ) {

			KindaSafeLocation = SearchStartPoint + Vector3.up * HeightAboveTrack;

			KindaSafeRotation = Quaternion.identity;

			return null;
		}

		// F is local to this segment, unlike the spline-wide TF used in the scan, which is why the
		// Fast segment methods below take it.
		float TFPos = NearestTrackSpline.GetNearestPointF (SearchStartPoint);

		Vector3 orientationUp = NearestTrackSpline.GetOrientationUpFast (TFPos);

		Vector3 position = NearestTrackSpline.InterpolateFast (TFPos);

		Vector3 newOrientationUp = NearestTrackSpline.GetOrientationUpFast (TFPos);

		Vector3 rawPosition = NearestTrackSpline.InterpolateFast (TFPos);

        // Each linecast spans ten times the requested height. For example, a HeightAboveTrack of 2
        // searches 20 units above and 20 units below the spline point.
        Vector3 linecastTopPoint = position + newOrientationUp * HeightAboveTrack * 10;
        Vector3 linecastBottomPoint = position - newOrientationUp * HeightAboveTrack * 10;
        RaycastHit linecastHit;

		// Unity specifies a string parameter, but internally maps that string to an integer which is used here.
		int trackLayerMask = 1 << LayerMask.NameToLayer ("TrackSurface");

        // Cast two lines, downwards from the spline first, then from above down to the spline
		bool linecastSuccess = Physics.Linecast (position, linecastBottomPoint, out linecastHit, trackLayerMask);
        if (!linecastSuccess)
        {
			linecastSuccess = Physics.Linecast(linecastTopPoint, position, out linecastHit, trackLayerMask);

			if (linecastSuccess)
			{
				// Second linecast succeeded! Spline markers are underneath the track.
				Debug.LogWarning("Nav spline is underneath track at " + linecastHit.point +
							   ". Please manually raise it above the track surface near " + linecastHit.collider.name,
							   linecastHit.collider);
			}
			else
			{
				// Both linecasts failed. Track is not near the spline markers.
				Debug.LogWarning("Nav spline is not placed close enough to track surface at " + position +
							   ". Please manually move " + NearestTrackSpline.name + " nearer to the track surface",
							   NearestTrackSpline);

				// No surface was hit, so the placement falls back to the spline point itself
				// lifted along the spline's up direction.
				KindaSafeLocation = rawPosition + newOrientationUp * HeightAboveTrack;

				KindaSafeRotation = Quaternion.LookRotation(NearestTrackSpline.GetTangentFast(0.0f), newOrientationUp);

				return NearestTrackSpline;
			}
        }

		// The height is added along the spline up, not world up. For example, a hit at y 5 with up
		// (0,1,0) and height 2 gives y 7.
		KindaSafeLocation = linecastHit.point + newOrientationUp * HeightAboveTrack;

		// The facing uses the segment's tangent at its start (F 0), not at TFPos.
		KindaSafeRotation = Quaternion.LookRotation (NearestTrackSpline.GetTangentFast (0.0f), newOrientationUp);

		return NearestTrackSpline;
    }

    /// <summary>
    /// Shifts by whole units until the value lies in 0..1. For example, 2.3 becomes 0.3 and -0.25
    /// becomes 0.75. Exactly 1.0 stays 1.0 because the test is strictly greater.
    /// </summary>
    public static float wrapTFValue(float tfToWrap)
    {
        while (tfToWrap > 1.0f)
        {
            tfToWrap -= 1.0f;
        }

        while (tfToWrap < 0.0f)
        {
            tfToWrap += 1.0f;
        }

        return tfToWrap;
    }

	/// <summary>
	/// Result record for the nearest-spline scan. It is filled only when a spline beats the stored
	/// distance.
	/// </summary>
	public class SplineSearchInfo {

		public float distanceToPointOnSpline;
		public float tfOnSpline;
		public float distanceOnSpline;
		public Vector3 position;
		public CurvySplineSegment nearestSegment;

		public SplineSearchInfo()
		{
			// Starting at float.MaxValue lets the first compared spline replace it.
			// distanceOnSpline is left at its default of 0.
			this.distanceToPointOnSpline = float.MaxValue;
			this.tfOnSpline = 0.0f;
			this.position = Vector3.zero;
			this.nearestSegment = null;
		}
	}
}
