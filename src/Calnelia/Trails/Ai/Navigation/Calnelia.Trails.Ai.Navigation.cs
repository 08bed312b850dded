/*
 * Models a steering corridor as an ordered list of portal segments, each holding left and right
 * edge points and a target point taken from a portal choice, plus apex and policy tags.
 * CorridorPortal keeps the segment just passed in previousCorridor and the upcoming ones in
 * corridor, with corridor[0] as the current segment. Progress moves the head into
 * previousCorridor, a replan clears everything, and a policy change can trim the list to its head.
 * The lookahead method walks from the passed target through the upcoming targets to a speed-scaled
 * distance, and DrawGizmos draws the same state in the editor.
 */
using System;
using System.Collections.Generic;
using Calnelia.Trails.Ai.Navigation;
using UnityEngine;

namespace Calnelia.Trails.Ai.Navigation {

	/// <summary>
	/// As a struct, a segment read from the list or the indexer is a copy, so setting apex or
	/// target on it leaves the stored entry unchanged unless it is written back.
	/// </summary>
	public struct CorridorPortalSegment {
		public Vector3 left;
		public Vector3 right;
		public Vector3 target;
		public CorridorApex apex;
		public TrackNavigationPortalChoice choice;
		public NavigationPolicy navigationPolicy;

		/// <summary>
		/// Edges and target start at the choice's Left, Right and Middle; apex and policy stay
		/// Unknown until assigned elsewhere.
		/// </summary>
		public CorridorPortalSegment(TrackNavigationPortalChoice choice) {
			this.left = choice.Left;
			this.right = choice.Right;
			this.target = choice.Middle;
			apex = CorridorApex.Unknown;
			navigationPolicy = NavigationPolicy.Unknown;
			this.choice = choice;
		}

		public TrackNavigationPortal Portal => choice.portal;

		public int ChoiceIndex => choice.index;

		public bool IsChoiceOutdated => !choice.IsIndated;

		public Vector3 UpNormal => choice.portal.normal.up;

		public Vector3 ForwardNormal => choice.portal.normal.forward;

		/// <summary>
		/// The third point sits 5% along the edge from left, raised by the portal's up normal, so
		/// the plane contains the left-right edge and the up direction; DrawGizmos uses GetSide on
		/// it to colour segments by which side the agent is on.
		/// </summary>
		public Plane ForwardPlane {
			get {
				var point = Vector3.Lerp(left, right, 0.05f) + choice.portal.normal.up;
				return new Plane(left, right, point);
			}
		}

		public Vector3 LeftNormal => -choice.portal.normal.right;

		public Plane LeftPlane {
			get {
				var point = left + choice.portal.normal.forward;
				var other = left + choice.portal.normal.up;
				return new Plane(left, point, other);
			}
		}

		public Vector3 RightNormal => choice.portal.normal.right;

		/// <summary>
		/// The point order is swapped relative to LeftPlane, which reverses the winding and so the
		/// direction of the plane's normal for the same construction.
		/// </summary>
		public Plane RightPlane {
			get {
				var point = right + choice.portal.normal.forward;
				var other = right + choice.portal.normal.up;
				return new Plane(right, other, point);
			}
		}

		/// <summary>
		/// An IsIndated choice reads its team straight from its own annotation. Otherwise the
		/// target's position along the portal edge is found, and the first annotation whose tmax is
		/// at least that position wins, falling back to the last one. With tmax 0.3, 0.7 and 1.0:
		/// 0.5 returns annotations[1], and 0.9 returns annotations[2].
		/// </summary>
		internal Int32 checkCaptureTeamAtTarget() {
			if (choice.IsIndated)
				return choice.portal.annotations[choice.index].team;
			float tween = Vectorx.calculateSegmentTween(choice.portal.Left, choice.portal.Right, target);
			var annotations = choice.portal.annotations;
			// With no annotations, this placeholder is returned through the Count == 0 test,
			// giving team -1.
			var annotation = annotations.Count > 0 ? annotations[0] : new TrackNavigationPortal.Annotation { team = -1 };
			if (tween <= annotation.tmax || annotations.Count == 0)
				return annotation.team;
			for (int i = 1; i < annotations.Count - 1; i++) {
				var ann = annotations[i];
				if (tween <= ann.tmax)
					return ann.team;
			}
			return annotations[annotations.Count - 1].team;
		}

		/// <summary>
		/// The sign of (steer × edge) · up tells which side of the steer line the left edge lies
		/// on. The 0.0001 margin makes near-collinear points count as no apex; the right-hand check
		/// uses the opposite sign, so a point on the line is neither.
		/// </summary>
		internal bool checkIfApexLeft(Vector3 sourceUp, Vector3 sourcePoint, Vector3 nextPoint) {
			var portalPoint = choice.Left - sourcePoint;
			var steerPoint = nextPoint - sourcePoint;
			var nrm = Vector3.Cross(steerPoint, portalPoint);
			var dot = Vector3.Dot(nrm, sourceUp);
			return dot > 0.0001f;
		}

		internal bool checkIfApexRight(Vector3 sourceUp, Vector3 sourcePoint, Vector3 nextPoint) {
			var portalPoint = choice.Right - sourcePoint;
			var steerPoint = nextPoint - sourcePoint;
			var nrm = Vector3.Cross(steerPoint, portalPoint);
			var dot = Vector3.Dot(nrm, sourceUp);
			return dot < -0.0001f;
		}

	}

	public class CorridorPortal {

		/// <summary>
		/// Null before the first progress and after a replan; the indexer returns it for negative
		/// indices.
		/// </summary>
		public CorridorPortalSegment? previousCorridor;

		public List<CorridorPortalSegment> corridor = new List<CorridorPortalSegment>();

		public Vector3 steeringTarget;

		public NavigationPolicy targetPolicy;

		/// <summary>
		/// Indices into corridor, with -1 meaning none. Both are reset by a replan and by a
		/// flushing policy change, and DrawGizmos indexes corridor with them directly.
		/// </summary>
		public int apexSecond = -1;

		public int apexFirst = -1;
		
		public CorridorPortal() {
		}

		/// <summary>
		/// The policy is always stored. Only when flushing with a passed segment present does the
		/// list shrink to corridor[0] and the apex indices clear.
		/// </summary>
		public void triggerCorridorPolicy(NavigationPolicy policy, bool flushCorridor) {
			this.targetPolicy = policy;
			if (flushCorridor & previousCorridor != null) {
				if (corridor.Count > 1)
					corridor.RemoveRange(1, corridor.Count - 1);
				apexFirst = -1;
				apexSecond = -1;
			}
		}

		/// <summary>
		/// Needs at least one segment; on an empty list the List indexer throws.
		/// </summary>
		public void triggerCorridorProgress() {
			previousCorridor = corridor[0];
			corridor.RemoveAt(0);
		}

		public void triggerCorridorReplan() {
			apexFirst = -1;
			apexSecond = -1;
			corridor.Clear();
			previousCorridor = null;
		}

		/// <summary>
		/// Returns null rather than throwing when the index is past the end.
		/// </summary>
		public CorridorPortalSegment? this[int index] {get{
			if (index < 0)
				return previousCorridor;
			if (index < corridor.Count)
				return corridor[index];
			return null;
		}}

		public CorridorPortalSegment? CurrentCorridor => (corridor.Count > 0) ? corridor[0] : (CorridorPortalSegment?)null;

		public CorridorPortalSegment? NextCorridor => (corridor.Count > 1) ? corridor[1] : (CorridorPortalSegment?)null;

		public int Length => corridor.Count;

		/// <summary>
		/// Needs previousCorridor set and a non-empty corridor.
		/// </summary>
		public Vector3 calculateLookaheadTarget(float pathingLookahead, Vector3 currentPosition, Vector3 currentForward, Vector3 currentVelocity) {
			var source = previousCorridor.Value;
			var target = corridor[0];
			
			float l = currentVelocity.z;
			// Scales by the z component of velocity but never drops below the base. With base 10:
			// z = 2 gives 20, and z = 0.5 stays 10.
			float lookaheadDistance = Mathf.Max(pathingLookahead, pathingLookahead * l);
			float remainingDistance = 0f;
			
			// The walk starts at the point Vectorx returns for the position on the line from the
			// passed target to the current one.
			Vector3 steerPoint = Vectorx.calculateSegmentPoint(source.target, target.target, currentPosition);
			for (int i = 0; i < corridor.Count; i++) {
				CorridorPortalSegment step = corridor[i];
				float stepDistance = Vector3.Distance(steerPoint, step.target);
				// With lookahead 20 and steps of 12 and 15: after the first, 12 is covered; 27
				// exceeds 20, delta is 7, and the point lies 8/15 of the way along the second
				// step.
				if (remainingDistance + stepDistance > lookaheadDistance) {
					float delta = remainingDistance + stepDistance - lookaheadDistance;
					return Vector3.Lerp(steerPoint, step.target, 1f - delta / stepDistance);
				}
				remainingDistance += stepDistance;
				steerPoint = step.target;
				source = step;
			}
			// The corridor is shorter than the lookahead, so the last target is used.
			return corridor[corridor.Count - 1].target;
		}

		public void DrawGizmos(RaceCar agent) {
			float sphereSize = 0.25f;
			float bigSphereSize = 0.75f;

			if (previousCorridor != null) {
				var previous = previousCorridor.Value;
				Gizmos.color = previous.ForwardPlane.GetSide(agent.cachedData.localToWorldPosition) ? Color.black : Color.grey;
				Gizmos.DrawLine(agent.cachedData.localToWorldPosition, previous.target);
				Gizmos.DrawLine(previous.left, previous.right);
			}

			if (corridor != null && corridor.Count > 0) {
				// The edge chain starts from corridor[0], so drawing begins at index 1. When a
				// passed segment exists, the chain starts from it instead and includes
				// corridor[0].
				int firstSegment = 1;
				var previous = corridor[0];

				Gizmos.color = previous.ForwardPlane.GetSide(agent.cachedData.localToWorldPosition) ? Color.magenta : Color.cyan;
				Gizmos.DrawLine(previous.left, previous.right);
				Gizmos.DrawLine(agent.cachedData.localToWorldPosition, steeringTarget);
				Gizmos.DrawSphere(steeringTarget, 1f);

				if (previousCorridor != null) {
					previous = previousCorridor.Value;
					firstSegment = 0;
				}

				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(previous.left, sphereSize);
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(previous.right, sphereSize);
				if (previous.apex == CorridorApex.Left) {
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(previous.left, 2f);
				}
				else if (previous.apex == CorridorApex.Right) {
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(previous.right, 2f);
				}
				else if (previous.apex == CorridorApex.Both) {
					Gizmos.color = Color.magenta;
					Gizmos.DrawSphere(previous.left, 2f);
					Gizmos.DrawSphere(previous.right, 2f);
				}

				Gizmos.color = Color.green;
				for (int i = firstSegment; i < corridor.Count; i++) {

					var current = corridor[i];

					Gizmos.color = Color.yellow;
					Gizmos.DrawSphere(current.left, sphereSize);
					Gizmos.DrawLine(previous.left, current.left);

					Gizmos.color = Color.red;
					Gizmos.DrawSphere(current.right, sphereSize);
					Gizmos.DrawLine(previous.right, current.right);

					Gizmos.color = Color.cyan;
					if (current.apex == CorridorApex.Left)
						Gizmos.DrawSphere(current.left, bigSphereSize);
					else if (current.apex == CorridorApex.Right)
						Gizmos.DrawSphere(current.right, bigSphereSize);
					else if (current.apex == CorridorApex.Both) {
						Gizmos.DrawSphere(current.left, bigSphereSize);
						Gizmos.DrawSphere(current.right, bigSphereSize);
					}

					previous = current;
				}

				if (previousCorridor != null) {
					previous = previousCorridor.Value;
					Gizmos.color = Color.cyan;
					// Segments tagged None are skipped, so each line joins the last drawn target
					// straight to the next apex or Unknown segment.
					for (Int32 i = 0; i < corridor.Count; i++) {
						var current = corridor[i];
						if (current.apex == CorridorApex.None)
							continue;
						if (current.apex == CorridorApex.Unknown) {
							Gizmos.color = Color.magenta;
						} else {
							Gizmos.color = Color.cyan;
						}
						Gizmos.DrawLine(previous.target, current.target);
						previous = current;
					}
					// The second apex is drawn only when a first one is set.
					if (-1 < apexFirst) {
						Gizmos.color = Color.red;
						var apex = corridor[apexFirst];
						
						if (apex.apex == CorridorApex.Both) {
							Gizmos.DrawLine(agent.cachedData.localToWorldPosition, apex.left);
							Gizmos.DrawSphere(apex.left, 1f);

							Gizmos.DrawLine(agent.cachedData.localToWorldPosition, apex.right);
							Gizmos.DrawSphere(apex.right, 1f);
						}
						else if (apex.apex == CorridorApex.Left) {
							Gizmos.DrawLine(agent.cachedData.localToWorldPosition, apex.left);
							Gizmos.DrawSphere(apex.left, 1f);
						}
						else if (apex.apex == CorridorApex.Right) {
							Gizmos.DrawLine(agent.cachedData.localToWorldPosition, apex.right);
							Gizmos.DrawSphere(apex.right, 1f);
						}

						if (-1 < apexSecond) {
							Gizmos.color = Color.yellow;
							var second = corridor[apexSecond];

							if (second.apex == CorridorApex.Both) {
								Gizmos.DrawLine(agent.cachedData.localToWorldPosition, second.left);
								Gizmos.DrawSphere(second.left, 1f);

								Gizmos.DrawLine(agent.cachedData.localToWorldPosition, second.right);
								Gizmos.DrawSphere(second.right, 1f);
							}
							else if (second.apex == CorridorApex.Left) {
								Gizmos.DrawLine(agent.cachedData.localToWorldPosition, second.left);
								Gizmos.DrawSphere(second.left, 1f);
							}
							else if (second.apex == CorridorApex.Right) {
								Gizmos.DrawLine(agent.cachedData.localToWorldPosition, second.right);
								Gizmos.DrawSphere(second.right, 1f);
							}

						}
					}
				}
			}
		}

	}
}
