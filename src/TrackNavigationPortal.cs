/*
 * Represents one cross-track portal as a component: a position, a frame of normals, and signed
 * offsets along normal.right that place its soft and hard edges, plus team annotations that split
 * the Left→Right span into tween ranges. writeTeamAnnotation splices a painted span into that list
 * and increments writestamp. calculateNavigationValue scores a move from one annotated span to
 * another as negative values, so longer or penalised moves score lower. The forwards and backwards
 * arrays link portals into a graph, and a static cache holds whatever portal array
 * configurePaintableCache was last given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Calnelia;

/// <summary>
/// An empty menu path hides this component from Unity's Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class TrackNavigationPortal : MonoBehaviour {
	#region Interplatory
	/// <summary>
	/// Scales the negated distance term, so an offroad target adds ten times the distance again,
	/// e.g. -0.002 gains a further -0.02.
	/// </summary>
	public static float offroadPenaltyPercentage = 10f;
	/// <summary>
	/// Applied per route filter the same way as the offroad factor, so an off-route move costs a
	/// hundred times its distance extra.
	/// </summary>
	public static float offroutePenaltyPercentage = 100f;
	#endregion
	[Serializable]
	public struct Types {
		public TrackSurfaceType surface;
		public TrackEdgeType left;
		public TrackEdgeType right;

		/// <summary>
		/// Each mask is one bit at the enum's integer value, e.g. a value of 3 gives 8, so it can
		/// be tested against a combined mask.
		/// </summary>
		public int surfaceMask { get { return 1 << (int)surface; } }
		public int leftMask { get { return 1 << (int)left; } }
		public int rightMask { get { return 1 << (int)right; } }
	}
	[Serializable]
	public struct Annotation {
		public int team;
		/// <summary>
		/// tmin and tmax are tween positions from Left (0) to Right (1), used as Lerp factors
		/// between those points.
		/// </summary>
		public float tmin;
		public float tmax;
		public NavigationValue vmax;
	}
	[Serializable]
	public struct Boundary {
		public float tLeft;
		public float tRight;
		public float tHardLeft;
		public float tHardRight;
	}
	[Serializable]
	public struct Normals {
		public Vector3 up;
		public Vector3 right;
		public Vector3 forward;
	}
	public bool goal;
	/// <summary>
	/// Treated as a bit set and tested against each route filter; zero means the portal never gets
	/// an off-route penalty.
	/// </summary>
	public byte route;
	public float width;
	public Types type;
	public Normals normal;
	public Vector3 position;
	public Boundary boundary;
	/// <summary>
	/// Incremented by every writeTeamAnnotation call that passes the range check.
	/// </summary>
	public int writestamp;
	public List<Annotation> annotations = new List<Annotation>();
	/// <summary>
	/// Links to directly succeeding portals.
	/// </summary>
	public TrackNavigationPortal[] forwards;
	/// <summary>
	/// Links to directly preceding portals.
	/// </summary>
	public TrackNavigationPortal[] backwards;
	/// <summary>
	/// Static, so one array is shared by every portal and replaced wholesale by
	/// configurePaintableCache.
	/// </summary>
	public static TrackNavigationPortal[] paintableCache { get; private set; }
	public static void configurePaintableCache(TrackNavigationPortal[] _paintableCache) {
		paintableCache = _paintableCache;
	}
	public TrackNavigationProbe probe { get; set; }
	/// <summary>
	/// Each edge is position moved along normal.right by a signed offset, e.g. position (0,0,0),
	/// right (1,0,0) and tLeft -4 give Left at (-4,0,0).
	/// </summary>
	public Vector3 Left { get { return position + (normal.right * boundary.tLeft); } }
	public Vector3 Right { get { return position + (normal.right * boundary.tRight); } }
	public Vector3 LeftHard { get { return position + (normal.right * boundary.tHardLeft); } }
	public Vector3 RightHard { get { return position + (normal.right * boundary.tHardRight); } }
	void Awake() {
		// GetComponentInParent also checks this object, so the probe may sit on the portal itself.
		probe = GetComponentInParent<TrackNavigationProbe>();
	}
	public static void calculateNavigationValue(ref NavigationNode action, out NavigationValue value) {
		Vector3 targetLeft = Vector3.Lerp(action.targetPortal.Left, action.targetPortal.Right, action.targetAnnotation.tmin);
		Vector3 targetRight = Vector3.Lerp(action.targetPortal.Left, action.targetPortal.Right, action.targetAnnotation.tmax);
		Vector3 targetMiddle = Vector3.Lerp(targetLeft, targetRight, 0.5f);

		Vector3 sourceLeft = Vector3.Lerp(action.sourcePortal.Left, action.sourcePortal.Right, action.sourceAnnotation.tmin);
		Vector3 sourceRight = Vector3.Lerp(action.sourcePortal.Left, action.sourcePortal.Right, action.sourceAnnotation.tmax);
		Vector3 sourceMiddle = Vector3.Lerp(sourceLeft, sourceRight, 0.5f);

		const float distanceMultiplier = 0.0001f;
		// Uses the smallest of the left-left, right-right and middle-middle squared gaps, taking
		// the square root once; a 20-unit middle gap yields sqrt(400) × 0.0001 = 0.002, negated to
		// -0.002.
		float distance = Mathf.Min(Vectorx.distanceSq(sourceLeft, targetLeft), Vectorx.distanceSq(sourceRight, targetRight));
		distance = Mathf.Min(distance, Vectorx.distanceSq(sourceMiddle, targetMiddle));
		distance = Mathf.Sqrt(distance);
		distance *= distanceMultiplier;
		distance *= -1f;

		const float angleMultiplier = 0.00001f;
		// Sums the sideways shifts of both span ends along the source's right axis, squares the
		// absolute sum and negates it, so lateral moves lower the value.
		float angles = Mathf.Abs(Vector3.Dot(action.sourcePortal.normal.right, (targetLeft - sourceLeft)) + Vector3.Dot(action.sourcePortal.normal.right, (targetRight - sourceRight)));
		angles *= angles;
		angles *= -1 * angleMultiplier;

		float offroadPenalty = 0;
		if (action.targetPortal.type.surface == TrackSurfaceType.Offroad) {
			offroadPenalty = distance * offroadPenaltyPercentage;
		}

		Vector2 teams = Vector2.one;
		if (action.targetPortal.type.surface == TrackSurfaceType.Paintable) {
			// Both teams negative is handled first, so the equal-team branch below only sees
			// non-negative teams.
			if (action.sourceAnnotation.team < 0 && action.targetAnnotation.team < 0) {
				teams = Vector2.one * 0.75f;
			} else if (action.sourceAnnotation.team == action.targetAnnotation.team) {
				int team = action.targetAnnotation.team;
				// Clamp01 then the int cast maps team 0 to index 0 and any team of 1 or more to
				// index 1, keeping the Vector2 index in range.
				team = (int)Mathf.Clamp01(team);
				teams[team] = 0.1f;
			} else if (action.targetAnnotation.team >= 0) {
				int team = action.targetAnnotation.team;
				team = (int)Mathf.Clamp01(team);
				teams[team] = 0.25f;
			} else if (action.targetAnnotation.team < 0) {
				teams = Vector2.one * 0.5f;
			}
		}
		Vector4 offroutes = Vector4.zero;
		int sourceBitroute = action.sourcePortal.route;
		uint oldnew = action.routeFilter[0];
		// A penalty is added only when the source has route bits and none of them are set in this
		// filter.
		if ((sourceBitroute > 0) && ((sourceBitroute & oldnew) == 0)) {
			offroutes.x = distance * offroutePenaltyPercentage;
		}
		uint oldnew_1 = action.routeFilter[1];
		if ((sourceBitroute > 0) && ((sourceBitroute & oldnew_1) == 0)) {
			offroutes.y = distance * offroutePenaltyPercentage;
		}
		uint oldnew_2 = action.routeFilter[2];
		if ((sourceBitroute > 0) && ((sourceBitroute & oldnew_2) == 0)) {
			offroutes.z = distance * offroutePenaltyPercentage;
		}
		uint oldnew_3 = action.routeFilter[3];
		if ((sourceBitroute > 0) && ((sourceBitroute & oldnew_3) == 0)) {
			offroutes.w = distance * offroutePenaltyPercentage;
		}
		value = new NavigationValue();
		value.routes.x = distance + offroadPenalty + offroutes.x;
		value.routes.y = distance + offroadPenalty + offroutes.y;
		value.routes.z = distance + offroadPenalty + offroutes.z;
		value.routes.w = distance + offroadPenalty + offroutes.w;
		// Team factors scale only the distance, while the offroad penalty is added unscaled.
		value.teams.x = (teams.x * distance) + offroadPenalty;
		value.teams.y = (teams.y * distance) + offroadPenalty;
		value.distance = distance + offroadPenalty;
		value.angles = angles + offroadPenalty;
	}
	public static Vector2 calculateNavigationValueDeprecated(
		TrackNavigationPortal sourcePortal, Annotation sourceAnnotation,
		TrackNavigationPortal targetPortal, Annotation targetAnnotation
	) {
		Vector3 targetLeft = Vector3.Lerp(targetPortal.Left, targetPortal.Right, targetAnnotation.tmin);
		Vector3 targetRight = Vector3.Lerp(targetPortal.Left, targetPortal.Right, targetAnnotation.tmax);
		Vector3 targetMiddle = Vector3.Lerp(targetLeft, targetRight, 0.5f);

		Vector3 sourceLeft = Vector3.Lerp(sourcePortal.Left, sourcePortal.Right, sourceAnnotation.tmin);
		Vector3 sourceRight = Vector3.Lerp(sourcePortal.Left, sourcePortal.Right, sourceAnnotation.tmax);
		Vector3 sourceMiddle = Vector3.Lerp(sourceLeft, sourceRight, 0.5f);

		const float distanceMultiplier = 0.0001f;
		float distance = Mathf.Min(Vectorx.distanceSq(sourceLeft, targetLeft), Vectorx.distanceSq(sourceRight, targetRight));
		distance = Mathf.Min(distance, Vectorx.distanceSq(sourceMiddle, targetMiddle));
		distance = Mathf.Sqrt(distance);
		distance *= distanceMultiplier;
		distance *= -1f;

		const float angleMultiplier = 0.0001f;
		float angles = Mathf.Abs(Vector3.Dot(sourcePortal.normal.right, (targetLeft - sourceLeft)) + Vector3.Dot(sourcePortal.normal.right, (targetRight - sourceRight)));
		angles *= angles;
		angles *= -1f * angleMultiplier;

		// Returns distance weighted per team; non-paintable sources start at 100 and paintable
		// ones at 10 before the target's surface and teams refine them.
		Vector2 teams = Vector2.zero;
		if (sourcePortal.type.surface == TrackSurfaceType.Paintable) {
			teams = Vector2.one * 10f;
			if (targetPortal.type.surface == TrackSurfaceType.Paintable) {
				if (sourceAnnotation.team < 0 && targetAnnotation.team < 0) {
					teams = Vector2.one * 2f;
				} else if (sourceAnnotation.team == targetAnnotation.team) {
					// Indexes teams by the raw team value with no clamping.
					teams[targetAnnotation.team] = 0.1f;
				} else if (targetAnnotation.team >= 0) {
					teams[targetAnnotation.team] = 0.5f;
				} else if (targetAnnotation.team < 0) {
					teams = Vector2.one * 1f;
				}
			}
		} else {
			teams = Vector2.one * 100f;
			if (targetPortal.type.surface == TrackSurfaceType.Paintable) {
				teams = Vector2.one * 0.5f;
			}
		}
		return teams * distance;
	}
	public static void writeTeamAnnotation(TrackNavigationPortal portal, Vector3 position, int team, float radius) {
		Annotation team_a;
		team_a.team = team;
		team_a.vmax = NavigationValue.zero;
		// Convert from world position to tween position on portal
		float tween = Calnelia.Vectorx.calculateSegmentTweenUnclamped(portal.Left, portal.Right, position);
		if (tween < 0 || tween > 1) return;
		float radiusTween = Mathf.Clamp01(radius / portal.width);
		// A near-zero width makes the write cover the whole portal instead of dividing by that
		// width.
		if (portal.width < 0.0001f) {
			team_a.tmin = 0;
			team_a.tmax = 1;
		} else {
			team_a.tmin = Mathf.Clamp01(tween - radiusTween);
			team_a.tmax = Mathf.Clamp01(tween + radiusTween);
		}
		// Update annotations and makke sure we have a contiguous segment chain
		List<Annotation> list = portal.annotations;
		++portal.writestamp;
		// Calculate write range
		if (team_a.tmin <= 0.0001f && team_a.tmax >= 0.9999f) {
			list.Clear();
			list.Add(team_a);
			return;
		}
		// Get write range
		int iMin = 0;
		// iMin is the first entry containing the new tmin, iMax the last containing the new tmax;
		// each stays at its end of the list if nothing matches.
		if (team_a.tmin > 0) {
			// Follows that > 1 entries to run here
			for (int i = 0; i < list.Count; ++i) {
				Annotation entry = list[i];
				if ((team_a.tmin >= entry.tmin && team_a.tmin <= entry.tmax)) {
					iMin = i;
					break;
				}
			}
		}
		int iMax = list.Count - 1;
		if (team_a.tmax < 1.0f) {
			for (int i = iMax; i >= 0; --i) {
				Annotation entry = list[i];
				if ((team_a.tmax >= entry.tmin && team_a.tmax <= entry.tmax)) {
					iMax = i;
					break;
				}
			}
		}
		// When both ends fall in one entry it is duplicated, so it can be cut into a piece before
		// and a piece after the new span.
		if (iMin == iMax) {
			list.Insert(iMin, list[iMin]);
			iMax = iMin + 1;
		} else {
			// Entries strictly between iMin and iMax are wholly covered by the new span and are
			// removed.
			int removeAt = iMin + 1;
			int removeCount = iMax - removeAt;
			if (removeCount > 0) {
				list.RemoveRange(removeAt, removeCount);
				iMax = removeAt;
			}
		}
		// Now insert on those positions
		Annotation oMin = list[iMin];
		oMin.tmax = team_a.tmin;
		list[iMin] = oMin;
		Annotation oMax = list[iMax];
		oMax.tmin = team_a.tmax;
		list[iMax] = oMax;
		list.Insert(iMax, team_a);
		// Theh rejoin contiguous list
		int appendRead = 0;
		// Post-increment leaves appendWrite at 0 and appendRead at 1, so each entry is compared
		// with the last kept one.
		int appendWrite = appendRead++;
		while (appendRead < list.Count) {
			Annotation rd = list[appendRead];
			Annotation wr = list[appendWrite];
			// Neighbours of the same team merge into one span and their vmax is cleared.
			if (rd.team == wr.team) {
				wr.tmin = Mathf.Min(wr.tmin, rd.tmin);
				wr.tmax = Mathf.Max(wr.tmax, rd.tmax);
				wr.vmax = NavigationValue.zero;
				list[appendWrite] = wr;
				list.RemoveAt(appendRead);
			} else {
				appendWrite = appendRead++;
			}
		}
		// And last pass for contiguous compression
		appendRead = 0;
		// Spans shorter than 0.0001 are removed and their midpoint becomes the shared edge of the
		// neighbours on both sides.
		while (appendRead < list.Count) {
			Annotation rd = list[appendRead];
			float length = rd.tmax - rd.tmin;
			if (length < 0.0001f) {
				float half = Mathf.Lerp(rd.tmin, rd.tmax, 0.5f);
				if (appendRead > 0) {
					Annotation wr = list[appendRead - 1];
					wr.tmax = half;
					list[appendRead - 1] = wr;
				}
				if (appendRead < list.Count - 1) {
					Annotation wr = list[appendRead + 1];
					wr.tmin = half;
					list[appendRead + 1] = wr;
				}
				list.RemoveAt(appendRead);
			} else {
				++appendRead;
			}
		}
	}
	public Vector3 calculateAnnotationMiddle(int annotationIndex) {
		// Indexes below the list return Left and indexes above it return Right, so callers get an
		// edge point rather than an error.
		if (annotationIndex < 0) {
			return Left;
		} else if (annotationIndex > annotations.Count - 1) {
			return Right;
		}
		Annotation annotation = annotations[annotationIndex];
		Vector3 a = Vector3.Lerp(Left, Right, annotation.tmin);
		Vector3 b = Vector3.Lerp(Left, Right, annotation.tmax);
		return Vector3.Lerp(a, b, 0.5f);
	}
	/// <summary>
	/// Projects the given point onto the plane spanned by this portal's right and forward vectors.
	/// No clamping in the x direction, because the portal plane is conceptually infinitely long.
	/// </summary>
	public Vector3 clampedPositionOnPortalPlane(Vector3 p) {
		// The plane passes through Left with normal.up as its normal, and only the component along
		// up is removed.
		return p - normal.up * Vector3.Dot(normal.up, p - Left);
	}
}
