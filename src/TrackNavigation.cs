/*
 * Picks the best next gate and lane section by scoring every forward portal and each of its
 * annotations, then turns the choice into world positions along the portal edge.
 * FindBestPortalChoice adds calculateNavigationValue's result to the target annotation's vmax,
 * both read under the given policy, and keeps the highest total. A choice records the portal's
 * writestamp when it is made, so IsIndated can later report whether that stamp still matches.
 * TrackNavigationAnalyser builds routeFilters from its four fields on Awake and clears the array
 * on OnDestroy.
 */
using UnityEngine;

public struct TrackNavigationPortalChoice
{
	public static TrackNavigationPortalChoice FindBestPortalChoice(uint[] routeFilter, NavigationPolicy policy, TrackNavigationPortal sourcePortal, int annotationIndex)
	{
		// One node is reused for every candidate, and its target fields are overwritten on each
		// pass before scoring.
		NavigationNode navigationNode = new NavigationNode();
		navigationNode.routeFilter = routeFilter;
		navigationNode.sourcePortal = sourcePortal;
		navigationNode.sourceAnnotation = sourcePortal.annotations[annotationIndex];

		// Starting at float.MinValue lets any finite score win. With no forwards or no
		// annotations, the result is a null portal with index -1.
		TrackNavigationPortalChoice bestPortalChoice = new TrackNavigationPortalChoice(null, -1, float.MinValue);
		int numberOfPortals = sourcePortal.forwards != null ? sourcePortal.forwards.Length : 0;
		for (int portalIndex = 0; portalIndex < numberOfPortals; ++portalIndex)
		{
			navigationNode.targetPortal = sourcePortal.forwards[portalIndex];

			int numberOfAnnotations = navigationNode.targetPortal.annotations.Count;
			for (int targetAnnotationIndex = 0; targetAnnotationIndex < numberOfAnnotations; ++targetAnnotationIndex)
			{
				navigationNode.targetAnnotation = navigationNode.targetPortal.annotations[targetAnnotationIndex];

				NavigationValue navigationValue;
				TrackNavigationPortal.calculateNavigationValue(ref navigationNode, out navigationValue);

				float value = navigationValue.GetValue(policy) + navigationNode.targetAnnotation.vmax.GetValue(policy);
				// The strict comparison keeps the first pair found when two totals tie.
				if (value > bestPortalChoice.value)
				{
					bestPortalChoice = new TrackNavigationPortalChoice(navigationNode.targetPortal, targetAnnotationIndex, value);
				}
			}
		}

		return bestPortalChoice;
	}

	public TrackNavigationPortal portal;
	public int index;
	public float value;
	public int stamp;

	public TrackNavigationPortalChoice(TrackNavigationPortal portal, int index = -1, float value = float.MinValue)
	{
		this.portal = portal;
		this.index = index;
		this.value = value;
		// A null portal gets a fixed sentinel stamp, and IsIndated is false for it anyway.
		this.stamp = portal ? portal.writestamp : int.MinValue + 1;
	}

	public bool IsIndated
	{
		get
		{
			// This is true only while the portal's writestamp still equals the stamp copied at
			// construction.
			return portal && portal.writestamp == stamp;
		}
	}

	public Vector3 Left 
	{ 
		get 
		{ 
			// An index of -1 collapses to Left and an index past the end collapses to Right, so
			// the span shrinks to one point.
			if (index < 0)
			{
				return portal.Left;
			}

			if (index >= portal.annotations.Count)
			{
				return portal.Right;
			}

			return Vector3.Lerp(portal.Left, portal.Right, portal.annotations[index].tmin);
		}
	}

	public Vector3 Right 
	{ 
		get 
		{ 
			if (index < 0)
			{
				return portal.Left;
			}

			if (index >= portal.annotations.Count)
			{
				return portal.Right;
			}

			return Vector3.Lerp(portal.Left, portal.Right, portal.annotations[index].tmax);
		}
	}

	public Vector3 Middle 
	{ 
		get 
		{ 
			Vector3 left = portal.Left;
			if (index < 0)
			{
				return left;
			}

			Vector3 right = portal.Right;
			if (index >= portal.annotations.Count)
			{
				return right;
			}

			TrackNavigationPortal.Annotation annotation = portal.annotations[index];

			// For example, tmin 0.2 and tmax 0.6 give 0.4, which is 40% of the way from Left to
			// Right.
			float tmiddle = Mathf.Lerp(annotation.tmin, annotation.tmax, 0.5f);
			return Vector3.Lerp(left, right, tmiddle);
		}
	}

	public delegate Vector2 NavigationValueFunction(TrackNavigationPortal sourcePortal, int sourceAnnotationIndex, TrackNavigationPortal targetPortal, int targetAnnotationIndex);
}


[DisallowMultipleComponent]
public class TrackNavigationAnalyser : MonoBehaviour
{
	public const string c_trackSurfaceString = "TrackSurface";
	public const string c_trackBarrierString = "TrackBarrier";

	[Header("General Config")]

	public bool isReversed;

	[System.NonSerialized]
	public uint[] routeFilters;

	[Header("Route Parameters")]
	public uint routeFilter0;
	public uint routeFilter1;
	public uint routeFilter2;
	public uint routeFilter3;

	public TrackNavigationProbe[] navigationProbes;
	
	public TrackNavigationPortal[] navigationPortals;

    [Header("Training Parameters")]
    [Range(10,1000)]
    public int numOfAdditionalTrainingIterations = 10;

    [Range(10,50)]
    public float initialAnnotationDivisionWidth = 25f;
	/// <summary>
	/// A new array is built in the fixed order 0 to 3, so later edits to the fields are not
	/// reflected until it is rebuilt.
	/// </summary>
	public uint[] buildRouteFilters()
	{
		return new uint[] { routeFilter0, routeFilter1, routeFilter2, routeFilter3 };
	}

	void Awake()
	{
		// The field is NonSerialized, so it is normally null here. A leftover array is logged and
		// replaced.
		if (routeFilters != null)
		{
			Debug.LogError("Expected routeFilters to be null");
			routeFilters = null;
		}

		routeFilters = buildRouteFilters();
	}

	void OnDestroy()
	{
		routeFilters = null;
	}
}
