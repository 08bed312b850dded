/*
 * Corrects a car's desired velocity so it keeps clear of other race cars and of the corridor's
 * side barriers, while staying under a top-speed limit. calculateAvoidance stores the desired
 * velocity and resets the constraint caches. It then fills them with half-plane constraints:
 * steering limits and barrier lines from the corridor first, then one constraint per nearby car.
 * It solves in the car's local frame, either with 2D lines in the XZ plane or with 3D planes, and
 * turns the result back into world space. The cached arrays and their offsets are state shared by
 * every step and rebuilt on each call, so the order is always clear, cache, then solve. A separate
 * pass builds per-car velocity-obstacle cones into a public list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;

[DisallowMultipleComponent]
[AddComponentMenu("")]
public partial class RaceCarAIAvoidance : RaceCarBehaviour
{
	/// <summary>
	/// Last desired velocity passed in, in world space; calculateRvo2 reads it from other cars
	/// through other.avoidance.optimal.
	/// </summary>
	public Vector3 optimal = Vector3.zero;
	/// <summary>
	/// Last corrected velocity produced by calculateAvoidance, in world space.
	/// </summary>
	public Vector3 avoidance = Vector3.zero;

	/// <summary>
	/// Fixed-capacity pool of 2D constraint lines. Only entries below cachedOrcas2Offset are valid
	/// for the current call; later slots keep stale data from earlier calls and are never read.
	/// </summary>
	private Orca2[] cachedOrcas2 = new Orca2[100];
	/// <summary>
	/// Count of valid 2D lines, which is also the slot the next line is written to; every producer
	/// post-increments it.
	/// </summary>
	private uint cachedOrcas2Offset = 0;
	/// <summary>
	/// Pool of 3D constraint planes; only the racer pass writes here, so steering and barrier lines
	/// never reach the 3D solver.
	/// </summary>
	private Orca3[] cachedOrcas3 = new Orca3[100];
	private uint cachedOrcas3Offset = 0;

	/// <summary>
	/// Rebuilt on every corridor call with one entry per corridor segment, so the left and right
	/// lists stay the same length.
	/// </summary>
	private List<AvoidanceBarrier> avoidanceBarrierLeft = new List<AvoidanceBarrier>();
	private List<AvoidanceBarrier> avoidanceBarrierRight = new List<AvoidanceBarrier>();

	/// <summary>
	/// When set, computeAvoidanceBarriers skips generating lines for that side of the corridor.
	/// </summary>
	public bool disableBarrierAvoidanceLeft = false;
	public bool disableBarrierAvoidanceRight = false;
	/// <summary>
	/// Per-car cones rebuilt by cacheRvosRacers; the ORCA solvers never read this list.
	/// </summary>
	public List<Rvo2> cachedRvos2 = new List<Rvo2>();

	/// <summary>
	/// Collider.bounds is a world-space axis-aligned box, so this is half its world X extent,
	/// whatever the car's heading.
	/// </summary>
	private float getColliderRadius(Collider collider)
	{
		return collider.bounds.size.x * 0.5f;
	}
	/// <summary>
	/// Full world Y extent of the bounds box; the avoidance code uses it as a length along the
	/// other car's forward axis.
	/// </summary>
	private float getColliderHeight(Collider collider)
	{
		return collider.bounds.size.y;
	}

	/// <summary>
	/// Full pass with corridor data. Steering lines go in first, then barrier lines (each barrier
	/// is skipped if an already cached line covers it), then racer constraints. The result is
	/// stored in avoidance and returned.
	/// </summary>
	public Vector3 calculateAvoidance(CorridorPortal corridor, Vector3 optimialVelocity)
	{
		optimal = optimialVelocity;

		clearOrcaCache();
		cacheOrcasConstraints(corridor);
		cacheOrcasBarriers(corridor);
		cacheOrcasRacers();

		// The 3D branch reads only cachedOrcas3, so the steering and barrier lines cached above
		// take no part when it is chosen.
		if (TrailsSettings.raceCarAI.useAvoidance3)
		{
			// Convert to local coordinates
			Vector3 vo = transform.InverseTransformVector(optimal);
			
			// Calculate
			Vector3 v;
			// The solver's return code (0 for a direct solution, 1 for the fallback) is not used;
			// v is taken either way.
			solveAvoidance3(vo, TrailsSettings.raceCarAI.avoidanceMaxspeed, out v);

			// Convert back to global system
			avoidance = transform.TransformVector(v);
		}
		else
		{
			// Convert to local coordinates
			Vector2 vo = Vector2x.swapYZ(transform.InverseTransformVector(optimal));

			// Calculate
			Vector2 v;
			solveAvoidance2(vo, TrailsSettings.raceCarAI.avoidanceMaxspeed, out v);

			// Convert back to global system
			avoidance = transform.TransformVector(Vector2x.swapYZ(v));
		}

		return avoidance;
	}
	/// <summary>
	/// Overload without a corridor: only racer constraints are cached, so the result avoids other
	/// cars but not barriers or steering limits.
	/// </summary>
	public Vector3 calculateAvoidance(Vector3 optimialVelocity)
	{
		optimal = optimialVelocity;

		clearOrcaCache();
		cacheOrcasRacers();

		if (TrailsSettings.raceCarAI.useAvoidance3)
		{
			// Convert to local coordinates
			Vector3 vo = transform.InverseTransformVector(optimal);

			// Calculate
			Vector3 v;
			solveAvoidance3(vo, TrailsSettings.raceCarAI.avoidanceMaxspeed, out v);

			// Convert back to global system
			avoidance = transform.TransformVector(v);
		}
		else
		{
			// Convert to local coordinates
			Vector2 vo = Vector2x.swapYZ(transform.InverseTransformVector(optimal));

			// Calculate
			Vector2 v;
			solveAvoidance2(vo, TrailsSettings.raceCarAI.avoidanceMaxspeed, out v);

			// Convert back to global system
			avoidance = transform.TransformVector(Vector2x.swapYZ(v));
		}

		return avoidance;
	}

	/// <summary>
	/// Only the counts are reset; stale entries stay in the arrays but are unreachable because
	/// every loop is bounded by the offsets.
	/// </summary>
	private void clearOrcaCache()
	{
		cachedOrcas2Offset = cachedOrcas3Offset = 0;
	}
	/// <summary>
	/// Adds steering limit lines only when the corridor has a previous segment; otherwise no
	/// steering line is cached.
	/// </summary>
	private void cacheOrcasConstraints(CorridorPortal corridor)
	{
		if (corridor.previousCorridor.HasValue)
		{
			// Steering Constraints
			Vector3 target = transform.InverseTransformPoint(corridor.steeringTarget);
			// Unit direction toward the steering target in the local horizontal plane.
			Vector2 targetXZ = Vector2x.swapYZ(target);
			Vector2 direction1 = targetXZ.normalized;
			// Rotates direction1 a quarter turn clockwise: for example (0,1) becomes (1,0).
			Vector2 orthogonalToDirection1 = new Vector2(direction1.y, -direction1.x);
			Orca2 orca = Orca2.none;
			orca.color = Color.Lerp(Color.red, Color.yellow, 0.5f);

			// Above half of npThrust the car gets two lines forming a wedge around the target
			// direction. With avoidanceSteeringConstraint 1 and direction (0,1), the first line
			// runs along (1,1)/√2 and the second along (1,-1)/√2; a larger constant tilts both
			// lines toward the target direction.
			if (owner.cachedData.speed > TrailsSettings.raceCarMovement.npThrust * 0.5f)
			{
				// Steering Constraint 1
				orca.direction = (
					TrailsSettings.raceCarAI.avoidanceSteeringConstraint * direction1 +
					orthogonalToDirection1).normalized;
				cachedOrcas2[cachedOrcas2Offset++] = orca;

				// Steering Constraint 2
				orca.direction = -(
					TrailsSettings.raceCarAI.avoidanceSteeringConstraint * direction1 -
					orthogonalToDirection1).normalized;
				cachedOrcas2[cachedOrcas2Offset++] = orca;
			}
			else
			{
				// At low speed a single line through the origin along the perpendicular is used.
				// The solvers count a line as violated when Determinant(direction, point - v) > 0.
				orca.point = Vector2.zero;
				orca.direction = orthogonalToDirection1;

				cachedOrcas2[cachedOrcas2Offset++] = orca;
			}
		}
	}
	private void cacheOrcasBarriers(CorridorPortal corridor)
	{
		// Own velocity in the local horizontal plane; it picks which part of each barrier's
		// velocity obstacle is nearest.
		Vector3 velocityLocal = transform.InverseTransformVector(owner.rigidbodyRef.velocity);
		Vector2 velocityXZ = Vector2x.swapYZ(velocityLocal);

		// Setup barriers
		avoidanceBarrierLeft.Clear();
		avoidanceBarrierRight.Clear();

		if (corridor.previousCorridor.HasValue)
		{
			// Extract barriers
			extractAvoidanceBarriers(corridor, avoidanceBarrierLeft, avoidanceBarrierRight);

			// Process barriers
			processAvoidanceBarriers(true, avoidanceBarrierLeft);
			processAvoidanceBarriers(false, avoidanceBarrierRight);

			// Calculate avoidance
			computeAvoidanceBarriers(velocityXZ, avoidanceBarrierLeft, avoidanceBarrierRight);
		}
	}
	/// <summary>
	/// Walks the corridor segments pairwise. The first pair uses previousCorridor as the previous
	/// segment, so each list ends with corridor.Length barriers.
	/// </summary>
	private void extractAvoidanceBarriers(
		CorridorPortal corridor,
		List<AvoidanceBarrier> barriersLeft, List<AvoidanceBarrier> barriersRight)
	{
		CorridorPortalSegment previousSegment = corridor.previousCorridor.Value;

		for (int i = 0; i < corridor.Length; ++i)
		{
			// Current segment
			CorridorPortalSegment currentSegment = corridor.corridor[i];

			// Extract and add left barrier
			AvoidanceBarrier barrierLeft;
			extractAvoidanceBarrier(true, previousSegment, currentSegment, out barrierLeft);
			barriersLeft.Add(barrierLeft);

			// Extract and add right barrier
			AvoidanceBarrier barrierRight;
			extractAvoidanceBarrier(false, previousSegment, currentSegment, out barrierRight);
			barriersRight.Add(barrierRight);

			// Track previous
			previousSegment = currentSegment;
		}
	}
	/// <summary>
	/// One wall span of the corridor in the car's local XZ plane: the point is the previous
	/// segment's left (or right) hard track edge relative to the car, and the direction is the unit
	/// step from it to the current segment's matching edge. The walls are the track's edges, not the
	/// chosen lane's, which a paint strip can make narrower than the car. Index and convex are set by
	/// processAvoidanceBarriers.
	/// </summary>
	private void extractAvoidanceBarrier(bool left, CorridorPortalSegment previous, CorridorPortalSegment current, out AvoidanceBarrier barrier)
	{
		Vector2 point = Vector2x.swapYZ(transform.InverseTransformPoint(left ? previous.Portal.LeftHard : previous.Portal.RightHard));
		Vector2 next = Vector2x.swapYZ(transform.InverseTransformPoint(left ? current.Portal.LeftHard : current.Portal.RightHard));

		barrier = new AvoidanceBarrier(point, (next - point).normalized);
	}
	/// <summary>
	/// Assigns each barrier its index and a convex flag by testing the turn made at it from the
	/// previous barrier. barriers[0] is read unconditionally, so an empty list throws.
	/// </summary>
	private void processAvoidanceBarriers(bool left, List<AvoidanceBarrier> barriers)
	{
		int barrierCount = barriers.Count;
		AvoidanceBarrier barrierPrevious = barriers[0];
		barrierPrevious.relativePoint = barrierPrevious.relativePoint - barrierPrevious.relativeDirection;

		for (int i = 0; i < barrierCount; ++i)
		{
			AvoidanceBarrier barrier = barriers[i];
			barrier.index = i;
			// Side test of the previous point against the line from this barrier's point along its
			// direction. The left wall counts <= 0 as convex and the right wall counts >= 0,
			// mirroring the opposite orientation of the two walls.
			float determinant = Vector2x.LeftOf(
				barrierPrevious.relativePoint,
				barrier.relativePoint + barrier.relativeDirection,
				barrier.relativePoint);
			barrier.convex = left ?	
				determinant <= 0 :
				determinant >= 0;
			// Stores the updated barrier in the list and carries it forward as the predecessor for
			// the next test.
			barriers[i] = barrierPrevious = barrier;
		}
	}
	private void computeAvoidanceBarriers(Vector2 velocity, List<AvoidanceBarrier> barriersLeft, List<AvoidanceBarrier> barriersRight)
	{
		// Setup
		float combinedRadius = getColliderRadius(owner.barrierCollider) * TrailsSettings.raceCarAI.avoidanceRadius;
		// Reciprocal of the avoidanceBarriers time horizon; barrier points are scaled by it to
		// reach velocity space.
		float invTimeHorizon = 1.0f / TrailsSettings.raceCarAI.avoidanceBarriers;

		// Loop through left and right barriers (take minimum since barriers lists must have same count)
		for (int barrierIndex = 0, barrierCount = System.Math.Min(barriersLeft.Count, barriersRight.Count) - 1; barrierIndex < barrierCount; ++barrierIndex)
		{
			// Compute left and right
			if(!disableBarrierAvoidanceLeft)
				computeAvoidanceBarrier(velocity, barriersLeft, barrierIndex, combinedRadius, invTimeHorizon, true);
			// Each line spans barriers i and i+1, which is why the loop stops one short of the
			// shorter list: 4 segments give 3 spans.
			if(!disableBarrierAvoidanceRight)
				computeAvoidanceBarrier(velocity, barriersRight, barrierIndex, combinedRadius, invTimeHorizon, false);
		}
	}
	/// <summary>
	/// Builds at most one line for the barrier span from barrierIndex to barrierIndex+1 and appends
	/// it to cachedOrcas2. ccw is true for the left wall and mirrors every leg and direction choice
	/// so both walls keep the car inside the corridor.
	/// </summary>
	private void computeAvoidanceBarrier(Vector2 velocity, List<AvoidanceBarrier> barriers, int barrierIndex, float radius, float invTimeHorizon, bool ccw)
	{
		// OrcaLines
		Orca2 result = Orca2.none;

		// Barriers
		AvoidanceBarrier b1 = barriers[barrierIndex];
		AvoidanceBarrier b2 = barriers[barrierIndex + 1];

		// VO - Check whether we are within reach of the VO exclusion zone
		for (int i = 0; i < cachedOrcas2Offset; ++i)
		{
			result = (cachedOrcas2[i]);
			if (Vector2x.Determinant(invTimeHorizon * (b1.relativePoint) - result.point, result.direction) - invTimeHorizon * radius >= -0.0001f
				&& Vector2x.Determinant(invTimeHorizon * (b2.relativePoint) - result.point, result.direction) - invTimeHorizon * radius >= -0.0001f)
				return;
		}

		// Barrier Distances
		float distanceSq1 = Vector2.SqrMagnitude(b1.relativePoint);
		float distanceSq2 = Vector2.SqrMagnitude(b2.relativePoint);
		float radiusSq = radius * radius; 

		// Distance to Point (0.0...1.0)
		Vector2 b = b2.relativePoint - b1.relativePoint;
		float t = Vector2.Dot((-b1.relativePoint), b) / Vector2.SqrMagnitude(b);

		// Distance to Barrier
		float distanceSqLine = Vector2.SqrMagnitude(-b1.relativePoint - t * b);

		result = Orca2.none;
		result.color = Color.red;

		// The first three cases handle a car already within radius of an endpoint or of the span.
		// The line goes through the origin, so only the direction of the velocity is limited.
		// Endpoint lines are perpendicular to the vector to that endpoint and are added only for
		// convex endpoints.
		if (t < 0.0f && distanceSq1 <= radiusSq)
		{
			if (b1.convex)
			{
				result.point = new Vector2(0, 0);
				if (ccw)
					result.direction = new Vector2(-b1.relativePoint.y, b1.relativePoint.x).normalized;
				else
					result.direction = new Vector2(b1.relativePoint.y, -b1.relativePoint.x).normalized;
				cachedOrcas2[cachedOrcas2Offset++] = result;
			}
		}
		else if (t > 1.0f && distanceSq2 <= radiusSq)
		{
			// The far endpoint also needs a non-negative determinant with its own direction before
			// it yields a line.
			if (b2.convex && Vector2x.Determinant(b2.relativePoint, b2.relativeDirection) >= 0)
			{
				result.point = new Vector2(0, 0);
				if (ccw)
					result.direction = new Vector2(-b2.relativePoint.y, b2.relativePoint.x).normalized;
				else
					result.direction = new Vector2(b2.relativePoint.y, -b2.relativePoint.x).normalized;
				cachedOrcas2[cachedOrcas2Offset++] = result;
			}
		}
		else if (t >= 0.0f && t < 1.0f && distanceSqLine <= radiusSq)
		{
			result.point = new Vector2(0, 0);
			if (ccw)
				result.direction = -b1.relativeDirection;
			else
				result.direction = b1.relativeDirection;
			cachedOrcas2[cachedOrcas2Offset++] = result;
		}
		else
		{
			// Leg Directions
			Vector2 l1;
			Vector2 l2;

			// t < 0.0f  / t > 1.0f
			if (t < 0.0f && distanceSqLine <= radiusSq)
			{
				result.type = 1;
				if (!b1.convex)
					return;
				// Swap so we can continue with uniform code
				b2 = b1;

				// Compute legs
				float leg = Mathf.Sqrt(distanceSq1 - radiusSq);
				l2 = new Vector2(b1.relativePoint.x * leg - b1.relativePoint.y * radius, b1.relativePoint.x * radius + b1.relativePoint.y * leg) / distanceSq1;
				l1 = new Vector2(b1.relativePoint.x * leg + b1.relativePoint.y * radius, -b1.relativePoint.x * radius + b1.relativePoint.y * leg) / distanceSq1;
			}
			else if (t > 1.0f && distanceSqLine <= radiusSq)
			{
				// Mirror case past b2: only the circle around b2 matters, and nothing is added if
				// b2 is reflex.
				result.type = 2;
				if (!b2.convex)
					return;
				// Swap so we can continue with uniform code
				b1 = b2;

				// Compute legs
				float leg = Mathf.Sqrt(distanceSq2 - radiusSq);
				l2 = new Vector2(b2.relativePoint.x * leg - b2.relativePoint.y * radius, b2.relativePoint.x * radius + b2.relativePoint.y * leg) / distanceSq2;
				l1 = new Vector2(b2.relativePoint.x * leg + b2.relativePoint.y * radius, -b2.relativePoint.x * radius + b2.relativePoint.y * leg) / distanceSq2;
			}
			// 0.0f <= t <= 1.0f
			else
			{
				// General case: a convex endpoint gets a tangent leg. A reflex endpoint's leg runs
				// along the barrier instead, so the obstacle edge follows the wall.
				result.type = 3;
				// B1 leg
				if (b1.convex)
				{
					float leg1 = Mathf.Sqrt(distanceSq1 - radiusSq);
					if (ccw)
						l1 = new Vector2(
							b1.relativePoint.x * leg1 - b1.relativePoint.y * radius,
							b1.relativePoint.x * radius + b1.relativePoint.y * leg1)
							/ distanceSq1;
					else
						l1 = new Vector2(
							b1.relativePoint.x * leg1 + b1.relativePoint.y * radius,
							-b1.relativePoint.x * radius + b1.relativePoint.y * leg1
							) / distanceSq1;
				}
				else
				{
					l1 = -b1.relativeDirection;
				}

				// B2 leg
				if (b2.convex)
				{
					float leg2 = Mathf.Sqrt(distanceSq2 - radiusSq);
					if (ccw)
						l2 = new Vector2(
							b2.relativePoint.x * leg2 + b2.relativePoint.y * radius,
							-b2.relativePoint.x * radius + b2.relativePoint.y * leg2
							) / distanceSq2;
					else
						l2 = new Vector2(
							b2.relativePoint.x * leg2 - b2.relativePoint.y * radius,
							b2.relativePoint.x * radius + b2.relativePoint.y * leg2
							) / distanceSq2;
				}
				else
				{
					l2 = b1.relativeDirection;
				}
			}
			// The single endpoint legs above are those of the right wall; the left wall mirrors them
			if (ccw && result.type != 3)
			{
				Vector2 swap = l1;
				l1 = l2;
				l2 = swap;
			}

			AvoidanceBarrier preB1 = b1;
			if(preB1.index > 0)
			{
				preB1 = barriers[preB1.index - 1];
			}
			else
			{
				preB1.relativePoint = preB1.relativePoint - preB1.relativeDirection;
				preB1.index = preB1.index - 1;
				preB1.convex = true;
			}

			// Reflex vertices don't affect legDirection
			bool avoidForwardB2 = false;
			bool avoidForwardB1 = false;
			if (ccw)
			{
				if (b1.convex && Vector2x.Determinant(l1, -preB1.relativeDirection) >= 0)
				{
					l1 = -preB1.relativeDirection;
					avoidForwardB2 = true;
				}
				if (b2.convex && Vector2x.Determinant(l2, (b2.relativeDirection)) <= 0)
				{
					l2 = b2.relativeDirection;
					avoidForwardB1 = true;
				}
			}
			else
			{
				if (b1.convex && Vector2x.Determinant(l1, -preB1.relativeDirection) <= 0)
				{
					l1 = -preB1.relativeDirection;
					avoidForwardB2 = true;
				}
				if (b2.convex && Vector2x.Determinant(l2, (b2.relativeDirection)) >= 0)
				{
					l2 = b2.relativeDirection;
					avoidForwardB1 = true;
				}
			}

			// Barrier points
			Vector2 pb1 = invTimeHorizon * (b1.relativePoint);
			Vector2 pb2 = invTimeHorizon * (b2.relativePoint);

			// Build
			Vector2 pb = pb2 - pb1;

			// Project on VO edges
			result.legDirectionLeft = l1;
			result.legDirectionRight = l2;
			// sv is the velocity's projection parameter on the cutoff span; it is set to 0.5 when
			// both ends are the same barrier, because pb is zero there and dividing by its length
			// is impossible. sw1 and sw2 are projections onto the two legs.
			float sv = b1.index == b2.index ? 0.5f : (Vector2.Dot(velocity - pb1, pb) / Vector2.SqrMagnitude(pb));
			float sw1 = Vector2.Dot(velocity - pb1, l1);
			float sw2 = Vector2.Dot(velocity - pb2, l2);

			// Project on VO barrier
			if ((sv < 0.0f && sw1 < 0.0f) || (b1.index == b2.index && sw1 < 0 && sw2 < 0))
			{
				Vector2 w1 = (velocity - pb1).normalized;
				result.direction = new Vector2(w1.y, -w1.x);
				result.point = pb1 + radius * invTimeHorizon * w1;
				result.color = Color.yellow;
				cachedOrcas2[cachedOrcas2Offset++] = result;
				return;
			}
			else if (sv > 1.0f && sw2 < 0.0f)
			{
				Vector2 w2 = (velocity - pb2).normalized;
				result.direction = new Vector2(w2.y, -w2.x);
				result.point = pb2 + radius * invTimeHorizon * w2;
				result.color = Color.blue;
				cachedOrcas2[cachedOrcas2Offset++] = result;
				return;
			}

			// Check best solution: VO, barrier, leg1 and leg2
			float distanceSqPoint = (sv < 0.0f || sv > 1.0f || b1.index == b2.index) ? float.PositiveInfinity :
				Vector2.SqrMagnitude(velocity - (pb1 + sv * pb));
			float distanceSqLeg1 = sw1 < 0.0f ? float.PositiveInfinity :
				Vector2.SqrMagnitude(velocity - (pb1 + sw1 * l1));
			float distanceSqLeg2 = sw2 < 0.0f ? float.PositiveInfinity :
				Vector2.SqrMagnitude(velocity - (pb2 + sw2 * l2));

			// Correct for left / right side tangent
			if (distanceSqPoint <= distanceSqLeg1 && distanceSqPoint <= distanceSqLeg2)
			{
				if (ccw)
					result.direction = -b1.relativeDirection;
				else
					result.direction = b1.relativeDirection;
					
				result.point = pb1 + (radius * invTimeHorizon) * new Vector2(-result.direction.y, result.direction.x);
				result.color = Color.magenta;
				cachedOrcas2[cachedOrcas2Offset++] = result;
			}
			else if (distanceSqLeg1 <= distanceSqLeg2)
			{
				// No line is added when leg 1 was replaced by the neighbouring wall's direction.
				if (avoidForwardB2)
					return;

				if (ccw)
					result.direction = l1;
				else
					result.direction = -l1;

				result.point = pb1 + (radius * invTimeHorizon) * new Vector2(-result.direction.y, result.direction.x);
				result.color = Color.green;
				cachedOrcas2[cachedOrcas2Offset++] = result;
			}
			else
			{
				// No line is added when leg 2 was replaced by the neighbouring wall's direction.
				if (avoidForwardB1)
					return;

				if (ccw)
					result.direction = -l2;
				else
					result.direction = l2;

				result.point = pb2 + (radius * invTimeHorizon) * new Vector2(-result.direction.y, result.direction.x);
				result.color = Color.cyan;
				cachedOrcas2[cachedOrcas2Offset++] = result;
			}
		}
	}

	/// <summary>
	/// Runs over every car in RaceCarService except the owner and computes both a 2D line and a 3D
	/// plane for each, whichever solver will run. result2_3 is reused across iterations and its
	/// fields are overwritten on each call.
	/// </summary>
	private void cacheOrcasRacers()
	{
		Orca3 result2_3 = Orca3.none;

		RaceCarService raceCarService = RaceCarService.Instance;
		List<RaceCar> raceCars = raceCarService.raceCars;
		int raceCarCount = raceCars.Count;

		for (int i = 0; i < raceCarCount; ++i)
		{
			RaceCar other = raceCars[i];
			if (other == owner) continue;

			// Calculate ORCA
			Orca2 result2 = Orca2.none; ;
			if (calculateOrca2XZ(other, ref result2))
				cachedOrcas2[cachedOrcas2Offset++] = result2;

			if (calculateOrca3XZ(other, ref result2_3))
				cachedOrcas3[cachedOrcas3Offset++] = result2_3;
		}
	}
	/// <summary>
	/// ORCA line for one other car in the local horizontal plane. Returns false when the car is
	/// beyond avoidanceDistance; output may then be partly filled and is discarded by the caller.
	/// </summary>
	private bool calculateOrca2XZ(RaceCar other, ref Orca2 output)
	{
		// Initialize
		output.avoider = other;

		// Toggle squared distance to save on number of calculations
		float avoidanceDistanceSq = TrailsSettings.raceCarAI.avoidanceDistance
			* TrailsSettings.raceCarAI.avoidanceDistance;

		// Toggle AI properties
		float avoidanceHorizon = 1.0f / TrailsSettings.raceCarAI.avoidanceHorizon;
		float avoidanceBias = TrailsSettings.raceCarAI.avoidanceBias;
		// The correction u is scaled by avoidanceBias. Against a human driver or a car slower than
		// 10, the bias is 1 and this car takes the whole correction itself.
		if (other.playerController.state.isHuman || other.cachedData.speed < 10.0f)
			avoidanceBias = 1;


		// Calculate relative self position (constant)
		Vector3 selfBarrierPositionLocal = transform.InverseTransformPoint(transform.position + transform.forward * getColliderHeight(owner.barrierCollider) * 0.5f);

		// Calculate relative other position
		Vector3 otherBarrierPositionLocal = transform.InverseTransformPoint(other.transform.position);


		Vector3 relativePositionLocal = otherBarrierPositionLocal - selfBarrierPositionLocal;
		Vector2 relativePositionXZ = Vector2x.swapYZ(relativePositionLocal);

		output.relativePosition = relativePositionXZ;
		output.distanceSq = relativePositionXZ.sqrMagnitude;
		// The cheap distance test comes before any velocity work; cars beyond the radius add no
		// line.
		if (output.distanceSq > avoidanceDistanceSq) // Outside of radius, no potential collision
			return false;

		// Calculate other velocity
		Vector3 velocityOtherLocal = transform.InverseTransformVector(other.rigidbodyRef.velocity);
		Vector2 velocityOtherXZ = Vector2x.swapYZ(velocityOtherLocal);

		// Calculate self velocity
		Vector3 velocitySelfLocal = transform.InverseTransformVector(owner.rigidbodyRef.velocity);
		Vector2 velocitySelfXZ = Vector2x.swapYZ(velocitySelfLocal);

		// Compute relative velocity
		output.relativeVelocity = velocitySelfXZ - velocityOtherXZ;

		float avoidanceRadius = getColliderRadius(owner.barrierCollider) * TrailsSettings.raceCarAI.avoidanceRadius;

		// Recalculate otherDirectionXZ more accurately (since in XZ-space)
		Vector3 directionOtherLocal = transform.InverseTransformVector(other.transform.forward);
		Vector2 directionOtherXZ = Vector2x.swapYZ(directionOtherLocal);

		// Determine RaceCarBarrier to use in calculations
		Vector2 othertargetup = Vector2.right;
		if (velocitySelfXZ.sqrMagnitude >= 1)
		{
			othertargetup = velocitySelfXZ.normalized;
			othertargetup = new Vector2(-othertargetup.y, othertargetup.x);
		}
		float otherProjectColliderHeight = Mathf.Abs(
			0.5f *
			(Vector2.Dot(directionOtherXZ * getColliderHeight(other.barrierCollider), othertargetup))
			) + getColliderRadius(other.barrierCollider);

		float otherCombinedRadius = otherProjectColliderHeight * TrailsSettings.raceCarAI.avoidanceRadius;
		Vector2 u;

		// Compute Orca2
		output.combinedRadius = avoidanceRadius + otherCombinedRadius;
		float combinedRadiusSq = output.combinedRadius * output.combinedRadius;
		// Not overlapping: w runs from the cutoff circle center (position/T) to the relative
		// velocity. When vDotW < 0 and vDotW² > r²|w|², the nearest obstacle boundary is the
		// cutoff circle, so u pushes out to radius r/T along w.
		if (output.distanceSq > combinedRadiusSq)
		{
			Vector2 w = output.relativeVelocity - avoidanceHorizon * output.relativePosition;
			float aWsq = Vector2.Dot(w, w);
			float vDotW = Vector2.Dot(w, output.relativePosition);

			// Project on cutoff circle
			if (vDotW < 0.0f && vDotW * vDotW > combinedRadiusSq * aWsq)
			{
				float AW = Mathf.Sqrt(aWsq);
				Vector2 unitW = w / AW;

				u = (output.combinedRadius * avoidanceHorizon - AW) * unitW;
				output.direction = new Vector2(unitW.y, -unitW.x);
				output.type = 0;
			}
			// Project on cone
			else
			{
				// Otherwise the nearest boundary is a leg; the sign of the determinant picks which
				// one. Example: position (0,5), radius 3 gives leg 4; the left leg is (-0.6,0.8)
				// and the right leg, divided by -distanceSq, is (-0.6,-0.8).
				float leg = Mathf.Sqrt(output.distanceSq - combinedRadiusSq);

				float determinant = (relativePositionXZ.x * w.y) -
					(relativePositionXZ.y * w.x);

				if (determinant > 0.0f)
				{
					output.direction = new Vector2(relativePositionXZ.x * leg -
						relativePositionXZ.y * output.combinedRadius,
						relativePositionXZ.x * output.combinedRadius +
						relativePositionXZ.y * leg) / output.distanceSq;
					output.type = 1;
				}
				else
				{
					output.direction = new Vector2(
						relativePositionXZ.x * leg + relativePositionXZ.y * output.combinedRadius,
						-relativePositionXZ.x * output.combinedRadius + relativePositionXZ.y * leg) / -output.distanceSq;
					output.type = 2;
				}

				// u moves the relative velocity onto its projection on the chosen leg.
				float unitDotW = Vector2.Dot(output.relativeVelocity, output.direction);
				u = unitDotW * output.direction - output.relativeVelocity;
				output.point = velocitySelfXZ + avoidanceBias * u;
			}
		}
		else
		{
			// Already overlapping: one physics step is used as the horizon, so the push aims to
			// separate the cars by the next step.
			float invTimeStep = 1.0f / Time.fixedDeltaTime;

			Vector2 w = output.relativeVelocity - invTimeStep * output.relativePosition;
			float aWsq = Vector2.Dot(w, w);

			// Project on cutoff circle
			float AW = Mathf.Sqrt(aWsq);
			Vector2 unitW = w / AW;

			u = (output.combinedRadius * invTimeStep - AW) * unitW;
			output.direction = new Vector2(unitW.y, -unitW.x);
			output.type = 3;
		}

		// Velocity offset
		output.point = velocitySelfXZ + avoidanceBias * u;

		return true;
	}
	/// <summary>
	/// 3D counterpart. Vertical components are removed from position and velocities, so the planes
	/// are vertical. Positions are measured from the car's origin, and the configured bias always
	/// applies, with no human or slow-car override.
	/// </summary>
	private bool calculateOrca3XZ(RaceCar other, ref Orca3 output)
	{
		// Initialize
		output.avoider = other;

		// Toggle squared distance to save on number of calculations
		float avoidanceDistanceSq = TrailsSettings.raceCarAI.avoidanceDistance
			* TrailsSettings.raceCarAI.avoidanceDistance;

		// Calculate relative self position (constant)
		Vector3 selfBarrierPositionLocal = transform.InverseTransformPoint(transform.position);

		// Calculate relative other position
		Vector3 otherBarrierPositionLocal = transform.InverseTransformPoint(other.transform.position);


		Vector3 relativePositionLocal = otherBarrierPositionLocal - selfBarrierPositionLocal;
		// Removes the local up component, leaving the horizontal offset.
		output.relativePosition = relativePositionLocal - Vector3.up * Vector3.Dot(Vector3.up, relativePositionLocal);
		output.distanceSq = Vector3.Dot(output.relativePosition, output.relativePosition);
		if (output.distanceSq > avoidanceDistanceSq) // Outside of radius, no potential collision
			return false;

		// Calculate other velocity
		Vector3 velocityOtherLocal = transform.InverseTransformVector(other.rigidbodyRef.velocity);
		velocityOtherLocal -= Vector3.up * Vector3.Dot(Vector3.up, velocityOtherLocal);

		// Calculate self velocity
		Vector3 velocitySelfLocal = transform.InverseTransformVector(owner.rigidbodyRef.velocity);
		velocitySelfLocal -= Vector3.up * Vector3.Dot(Vector3.up, velocitySelfLocal);

		// Compute relative velocity
		output.relativeVelocity = velocitySelfLocal - velocityOtherLocal;

		float avoidanceRadius = getColliderRadius(owner.barrierCollider) * TrailsSettings.raceCarAI.avoidanceRadius;
		
		// Recalculate otherDirectionXZ more accurately (since in XZ-space)
		Vector3 directionOtherLocal = transform.InverseTransformVector(other.transform.forward);
		Vector3 othertargetup = Vector3.right;
		if (velocitySelfLocal.sqrMagnitude >= 1)
		{
			othertargetup = velocitySelfLocal.normalized;
			// Perpendicular to own velocity, found by a 90° turn about local up; Vector3.right is
			// used below speed 1.
			othertargetup = Quaternion.AngleAxis(90, Vector3.up) * othertargetup;
		}

		// Determine RaceCarBarrier to use in calculations
		float otherProjectColliderHeight = Mathf.Abs(
			0.5f *
			(Vector3.Dot((directionOtherLocal * getColliderHeight(other.barrierCollider)), othertargetup))
			) + getColliderRadius(other.barrierCollider);

		float otherCombinedRadius = otherProjectColliderHeight * TrailsSettings.raceCarAI.avoidanceRadius;

		output.combinedRadius = avoidanceRadius + otherCombinedRadius;
		float combinedRadiusSq = output.combinedRadius * output.combinedRadius;
		float avoidanceHorizon = 1.0f / TrailsSettings.raceCarAI.avoidanceHorizon;

		Vector3 u;
		if (output.distanceSq > combinedRadiusSq)
		{
			// Same cutoff circle test as the 2D case; the plane normal is the unit w.
			Vector3 w = output.relativeVelocity - avoidanceHorizon * output.relativePosition;
			float aWsq = Vector3.Dot(w, w);
			float vDotW = Vector3.Dot(w, output.relativePosition);

			// Project on cutoff circle
			if (vDotW < 0.0f && vDotW * vDotW > combinedRadiusSq * aWsq)
			{
				float AW = Mathf.Sqrt(aWsq);
				Vector3 unitW = w / AW;

				u = (output.combinedRadius * avoidanceHorizon - AW) * unitW;
				output.point = velocitySelfLocal + TrailsSettings.raceCarAI.avoidanceBias * u;
				output.normal = unitW;
				output.type = 0;
			}
			// Project on cone
			else
			{
				// Cone case: t comes from Quadratic.QuickSolve with coefficients |p|², p·v and
				// |v|² - |p×v|²/(|p|²-r²). w1 = v - t·p, and u moves out by r·t - |w1| along w1,
				// the same form as the cutoff step with t as the inverse time.
				Vector3 cross = Vector3.Cross(output.relativePosition, output.relativeVelocity);
				float t = Quadratic.QuickSolve(
					output.distanceSq,
					Vector3.Dot(output.relativePosition, output.relativeVelocity),
					(Vector3.Dot(output.relativeVelocity, output.relativeVelocity) - (Vector3.Dot(cross, cross) / (output.distanceSq - combinedRadiusSq))));

				Vector3 w1 = output.relativeVelocity - t * output.relativePosition;
				float w1Mag = w1.magnitude;

				Vector3 unitW = w1 / w1Mag;
				u = (output.combinedRadius * t - w1Mag) * unitW;
				output.point = velocitySelfLocal + TrailsSettings.raceCarAI.avoidanceBias * u;
				output.normal = unitW;
				output.type = 1;
			}
		}
		else
		{
			// Overlapping: one physics step is used as the horizon, as in the 2D case.
			float invTimeStep = 1.0f / Time.fixedDeltaTime;

			Vector3 w = output.relativeVelocity - invTimeStep * output.relativePosition;
			float wMag = w.magnitude;

			Vector3 unitW = w / wMag;
			u = (output.combinedRadius * invTimeStep - wMag) * unitW;
			output.point = velocitySelfLocal + TrailsSettings.raceCarAI.avoidanceBias * u;
			output.normal = unitW;
			output.type = 2;
		}

		return true;
	}	
	
	/// <summary>
	/// 2D solve. It first looks for the point nearest the desired velocity that satisfies every
	/// line. If line i fails, each later line violated by more than the current worst is made the
	/// pivot: earlier lines are projected onto it, and the velocity that least violates them is
	/// found. Returns 0 for a direct solution, 1 for the fallback.
	/// </summary>
	private int solveAvoidance2(Vector2 optimalVelocity, float maxSpeed, out Vector2 correctedVelocity)
	{
		// Solve closest point
		int failed = solveForClosestPoint2(optimalVelocity, maxSpeed, out correctedVelocity);
		if (failed >= 0)
		{
			// Failed - Optimize for distance
			float distance = 0.0f;
			for (int i = failed; i < cachedOrcas2Offset; ++i)
			{
				Orca2 currentLine = cachedOrcas2[i];
				Vector2 w = currentLine.point - correctedVelocity;

				// Violation depth of this line; only lines deeper than the worst handled so far
				// are reworked.
				if (Vector2x.Determinant(currentLine.direction, w) > distance)
				{
					List<Line2> projLines = new List<Line2>();
					for (int j = 0; j < i; ++j)
					{
						Orca2 otherLine = cachedOrcas2[j];

						Line2 line;

						float determinant = Vector2x.Determinant(currentLine.direction, otherLine.direction);
						// Parallel pairs: the same direction adds nothing, and opposite directions
						// use the midpoint of the two points.
						if (determinant * determinant <= Mathf.Epsilon)
						{
							// Line Currently checking and being checked against are parallel
							float dot = Vector2.Dot(currentLine.direction, otherLine.direction);
							if (dot > 0.0f)
								continue; //Same direction
							else

								line.p = 0.5f * (currentLine.point + otherLine.point);
						}
						else
						{
							// Get intersection of two lines
							float distanceToIntersect = Vector2x.Determinant(otherLine.direction, currentLine.point - otherLine.point) / determinant;
							line.p = currentLine.point + distanceToIntersect * currentLine.direction;
						}

						// Direction of the projected constraint is the normalized difference of
						// the two directions.
						line.d = (otherLine.direction - currentLine.direction).normalized;
						projLines.Add(line);
					}

					// The pivot's direction turned a quarter turn counter-clockwise is passed as
					// the preferred direction; the solve starts from it at maxSpeed.
					Vector2 tangent = new Vector2(-currentLine.direction.y, currentLine.direction.x);
					Vector2 previousVelocity = correctedVelocity;
					// A failure here comes only from floating point error; the previous velocity is kept.
					if (solveForDirection2(projLines, tangent, maxSpeed, out correctedVelocity) >= 0)
						correctedVelocity = previousVelocity;
					// New worst violation; later lines must exceed it before they are reworked.
					distance = Vector2x.Determinant(currentLine.direction, currentLine.point - correctedVelocity);
				}
			}

			return 1;
		}
		else
		{
			// Success
			return 0;
		}
	}
	// Optimized version, assumes 'projPlanes' is sorted prior to calling,
	// i.e. intersections are calculated from lowest index to highest index as you go up the list
	private int solveForDirection2(List<Line2> projectionLines, Vector2 directionNormal, float maxSpeed, out Vector2 correctedDirection)
	{
		// Starts at the preferred direction at full speed. For each violated projected line, it
		// moves onto that line within the speed circle and earlier lines. Returns -1, or the index
		// of a line with no feasible point.
		correctedDirection = directionNormal * maxSpeed;
		for (int i = 0, count = projectionLines.Count; i < count; ++i)
		{
			Line2 current = projectionLines[i];
			if (Vector2x.Determinant(current.d, current.p - correctedDirection) > 0.0f)
			{
				// Violates constraints, calculate within worldspace
				Vector2 temp = correctedDirection;
				if (solveForDirection2(projectionLines, i, directionNormal, maxSpeed, out temp))
					correctedDirection = temp;
				else
					return i; // Fail
			}
		}
		return -1; // Optimal solution found, not near border
	}
	// Optimized version, only computes intersections starting from projectionIndex down to 0
	private bool solveForDirection2(List<Line2> projectionLines, int projectionIndex, Vector2 directionNormal, float maxSpeed, out Vector2 correctedDirection)
	{
		// Line against the speed circle: for unit d, |p + t·d| = s gives t = -p·d ± √((p·d)² + s²
		// - |p|²). Example: p (0,1), d (1,0), s 2 gives t in [-√3, √3]; a negative discriminant
		// means the line misses the circle.
		float maxSpeedSq = maxSpeed * maxSpeed;

		Line2 current = projectionLines[projectionIndex];
		float d1 = Vector2.Dot(current.p, current.d);
		float pMagSq = current.p.sqrMagnitude;

		float discriminant = (d1 * d1) + maxSpeedSq - pMagSq;
		if (discriminant < 0.0f)
		{
			correctedDirection = Vector2.zero;
			return false;
		}
		float sqrt = Mathf.Sqrt(discriminant);

		float tLeft = -d1 - sqrt;
		float tRight = -d1 + sqrt;

		// Only limit based on projections before current ("in the past").
		for (int i = 0; i < projectionIndex; ++i)
		{
			Line2 previous = projectionLines[i];
			// Each earlier line trims the interval; the sign of the denominator decides which end
			// it bounds. Parallel lines fail only when numerator < 0.
			float denominator = Vector2x.Determinant(current.d, previous.d);
			float numerator = Vector2x.Determinant(previous.d, current.p - previous.p);
			if ((denominator * denominator) <= Mathf.Epsilon)
			{
				// Lines are parallel
				if (numerator < 0.0f)
				{
					correctedDirection = Vector2.zero;
					return false;
				}
				continue;
			}

			if (denominator < 0.0f)
				tLeft = Mathf.Max(tLeft, numerator / denominator);
			else
				tRight = Mathf.Min(tRight, numerator / denominator);
			if (tLeft > tRight)
			{
				correctedDirection = Vector2.zero;
				return false;
			}
		}

		// Update correctedDirection to the optimal value, i.e. as close as possible to the preferred direction,
		// taking the left bound when the line points against it and the right bound otherwise
		float t = Vector2.Dot(directionNormal, current.d) < 0.0f ? tLeft : tRight;

		// The result is always an interval end, so it lies on the speed circle or on a clipped
		// bound, never inside.
		correctedDirection = current.p + t * current.d;
		return true;
	}
	/// <summary>
	/// Clamps the desired velocity to maxSpeed first: (30,40) with max 25 becomes (15,20). Each
	/// violated line in order then moves the result onto that line, honoring all earlier lines.
	/// Returns -1, or the index where this fails.
	/// </summary>
	private int solveForClosestPoint2(Vector2 optimalVelocity, float maxSpeed, out Vector2 correctedVelocity)
	{
		float maxSpeedSq = maxSpeed * maxSpeed;

		correctedVelocity = optimalVelocity;
		if (correctedVelocity.sqrMagnitude > maxSpeedSq)
			correctedVelocity = correctedVelocity.normalized * maxSpeed;

		for (int i = 0; i < cachedOrcas2Offset; ++i)
		{
			Orca2 orca = cachedOrcas2[i];
			float determinant = Vector2x.Determinant(orca.direction, orca.point - correctedVelocity);
			if (determinant > 0.0f)
			{
				// Solve constraints
				Vector2 result;
				if (solveForClosestPoint2(i, optimalVelocity, maxSpeedSq, out result))
					correctedVelocity = result;
				else
					return i; // Failed
			}
		}
		return -1; // Optimal solution found
	}
	/// <summary>
	/// Same circle interval as the direction solver, clipped by every line before orcaIndex.
	/// </summary>
	private bool solveForClosestPoint2(int orcaIndex, Vector2 optimalVelocity, float maxSpeedSq, out Vector2 correctedVelocity)
	{
		Orca2 orca = cachedOrcas2[orcaIndex];
		float t = Vector2.Dot(orca.point, orca.direction);
		float n = (t * t) + maxSpeedSq - orca.point.sqrMagnitude;
		if (n < 0.0f)
		{
			correctedVelocity = Vector2.zero;
			return false;
		}
		float sqrt = Mathf.Sqrt(n);
		float tLeft = -t - sqrt;
		float tRight = -t + sqrt;

		for (int i = 0; i < orcaIndex; ++i)
		{
			Orca2 other = cachedOrcas2[i];
			float denominator = Vector2x.Determinant(orca.direction, other.direction);
			float numerator = Vector2x.Determinant(other.direction, orca.point - other.point);
			if (denominator * denominator <= Mathf.Epsilon)
			{
				// Parallel paths fail if the line is on the left of the line the "translated" circle is checking against
				if (numerator < 0.0f)
				{
					// Fail
					correctedVelocity = Vector2.zero;
					return false;
				}
				continue;
			}

			if (denominator < 0.0f)
				tLeft = Mathf.Max(tLeft, numerator / denominator);
			else
				tRight = Mathf.Min(tRight, numerator / denominator);
			if (tLeft > tRight)
			{
				// Fail
				correctedVelocity = Vector2.zero;
				return false;
			}
		}

		// Point on the line nearest the desired velocity, clamped to the interval. Example: point
		// (0,1), direction (1,0), desired (3,5), max 2: the projection 3 clamps to √3, giving
		// (1.732,1).
		Vector2 dir = optimalVelocity - orca.point;
		float dDotV = Vector2.Dot(orca.direction, dir);
		dDotV = Mathf.Clamp(dDotV, tLeft, tRight);
		correctedVelocity = orca.point + dDotV * orca.direction;
		return true;
	}

	/// <summary>
	/// 3D counterpart of solveAvoidance2 using planes; violation is Dot(normal, point - v) &gt; 0,
	/// and the return codes have the same meaning.
	/// </summary>
	private int solveAvoidance3(Vector3 optimalVelocity, float maxSpeed, out Vector3 correctedVelocity)
	{
		// Solve closest point
		int failed = solveForClosestPoint3(optimalVelocity, maxSpeed, out correctedVelocity);
		if (failed >= 0)
		{
			// Failed - Optimize for distance
			float distance = 0.0f;
			for (int i = failed; i < cachedOrcas3Offset; ++i)
			{
				Orca3 currentLine = cachedOrcas3[i];
				Vector3 w = currentLine.point - correctedVelocity;
				 
				if (Vector3.Dot(currentLine.normal, w) > distance)
				{
					List<Plane3> projPlanes = new List<Plane3>();
					for (int j = 0; j < i; ++j)
					{
						Orca3 otherLine = cachedOrcas3[j];

						// The cross product is the direction shared by both planes. lineDirection
						// lies in the pivot plane across it, and following it from the pivot point
						// reaches the other plane, where the projected plane is anchored.
						Vector3 intersection = Vector3.Cross(otherLine.normal, currentLine.normal);
						Plane3 plane;

						// Test  for edge-case where lines are parallel
						if (Vector3.Dot(intersection, intersection) > Mathf.Epsilon)
						{
							var lineDirection = Vector3.Cross(intersection, currentLine.normal);
							var lineDelta = otherLine.point - currentLine.point;

							var distToPlane = Vector3.Dot(lineDelta, otherLine.normal);
							var distDirToPlane = Vector3.Dot(lineDirection, otherLine.normal);
							plane.p = currentLine.point + (distToPlane / distDirToPlane) * lineDirection;
						}
						else // Parallel Lines, they don't intersect
						{
							float dot = Vector3.Dot(otherLine.normal, currentLine.normal);
							if (dot > 0.0f)
								continue; //Same direction

							// Opposite parallel planes are anchored at the midpoint of their
							// points.
							plane.p = 0.5f * (currentLine.point + otherLine.point);
						}

						plane.n = (otherLine.normal - currentLine.normal).normalized;
						projPlanes.Add(plane);
					}
					Vector3 temp;
					// The pivot's normal is the preferred direction, so the fallback starts from
					// normal·maxSpeed; if it fails the previous velocity is kept.
					if (solveForDirection3(projPlanes, currentLine.normal, maxSpeed, out temp) < 0)
						correctedVelocity = temp;
					distance = Vector3.Dot(currentLine.normal, currentLine.point - correctedVelocity);
				}
			}
			return 1;
		}
		else
		{
			// Success
			return 0;
		}
	}
	// Optimized version, assumes 'projPlanes' is sorted prior to calling,
	// i.e. intersections are calculated from lowest index to highest index as you go up the list
	private int solveForDirection3(List<Plane3> projectionPlanes, Vector3 directionNormal, float maxSpeed, out Vector3 correctedDirection)
	{
		// Starts at the preferred direction at full speed and projects onto each violated plane in
		// turn; returns -1, or the failing index.
		correctedDirection = directionNormal * maxSpeed;
		for (int i = 0, count = projectionPlanes.Count; i < count; ++i)
		{
			Plane3 current = projectionPlanes[i];
			var distanceSq = current.p - correctedDirection;
			if (Vector3.Dot(current.n, distanceSq) > 0.0f)
			{
				// Violates constraints, calculate within worldspace
				Vector3 temp = correctedDirection;
				if (solveForDirection3(projectionPlanes, i, directionNormal, maxSpeed, out temp))
					correctedDirection = temp;
				else
					return i; // Fail
			}
		}
		return -1; // Optimal solution found, not near border
	}
	// Optimized version, only computes intersections starting from projectionIndex down to 0
	private bool solveForDirection3(List<Plane3> projectionPlanes, int projectionIndex, Vector3 optimialDirection, float maxSpeed, out Vector3 correctedDirection)
	{
		// The plane cuts the speed sphere in a circle centered at (p·n)n with radius² s² - (p·n)².
		// Example: p·n 3, s 5 gives center 3n and radius 4. The start point is that center plus
		// the preferred direction's in-plane part scaled to the radius, or just the center if that
		// part is zero.
		float maxSpeedSq = maxSpeed * maxSpeed;

		Plane3 current = projectionPlanes[projectionIndex];

		float pDotN = Vector3.Dot(current.p, current.n);
		float pDotNSq = pDotN * pDotN;
		if (pDotNSq > maxSpeedSq)
		{
			correctedDirection = Vector3.zero;
			return false;
		}

		float tSq = maxSpeedSq - pDotNSq;

		Vector3 centerToOrthogonalPoint = pDotN * current.n;
		float optDotA = Vector3.Dot(optimialDirection, current.n);
		Vector3 radial = optimialDirection - optDotA * current.n;
		float radialMag = Vector3.Dot(radial, radial);

		correctedDirection = centerToOrthogonalPoint;
		if (radialMag > Mathf.Epsilon)
			correctedDirection = centerToOrthogonalPoint + Mathf.Sqrt(tSq / radialMag) * radial;

		// Only limit based on projections before current ("in the past").
		for (int i = 0; i < projectionIndex; ++i)
		{
			Plane3 other = projectionPlanes[i];

			var otherCenterToPoint = other.p - correctedDirection;
			// When an earlier plane is violated, the result moves to the line where both planes
			// meet and is solved there against planes before i.
			if (Vector3.Dot(other.n, otherCenterToPoint) > 0.0f)
			{
				Vector3 intersection = Vector3.Cross(other.n, current.n);
				// Check  for edge-case where planes are parallel
				if (Vector3.Dot(intersection, intersection) <= Mathf.Epsilon)
					return false;
				Vector3 lineDirection = intersection.normalized;

				// lineNormal lies in the current plane across the shared line; stepping along it
				// from the circle center reaches the other plane at lineHit.
				Vector3 lineNormal = Vector3.Cross(lineDirection, current.n);
				Vector3 lineDelta = other.p - centerToOrthogonalPoint;

				float planeProjLineDelta = Vector3.Dot(lineDelta, other.n);
				float planeProjLineDirection = Vector3.Dot(lineNormal, other.n);
				float t = planeProjLineDelta / planeProjLineDirection;
				Vector3 lineHit = centerToOrthogonalPoint + t * lineNormal;

				Vector3 temp = correctedDirection;
				if (solveForDirection3(lineHit, lineDirection, projectionPlanes, i, optimialDirection, maxSpeedSq, out temp))
					correctedDirection = temp;
				else
					return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Line against the speed sphere gives an interval, clipped by planes before projectionIndex.
	/// Here a negative denominator bounds tRight because numerator is measured from the line point
	/// to the plane. The end chosen follows the preferred direction.
	/// </summary>
	private bool solveForDirection3(Vector3 linePoint, Vector3 lineDirection, List<Plane3> projectionPlanes, int projectionIndex, Vector3 optimalDirection, float maxSpeedSq, out Vector3 correctedDirection)
	{
		// Intersect a circle and a line

		// "Solving for intersections with unit circle"
		float d1 = Vector3.Dot(linePoint, lineDirection);
		float pMagSq = d1 * d1;

		float discriminant = pMagSq + maxSpeedSq - Vector3.Dot(linePoint, linePoint);
		if (discriminant < 0.0f)
		{
			correctedDirection = Vector3.zero;
			return false;
		}
		float sqrt = Mathf.Sqrt(discriminant);
		float tLeft = -d1 - sqrt;
		float tRight = -d1 + sqrt;

		Plane3 other;
		for (int i = 0; i < projectionIndex; i++)
		{
			other = projectionPlanes[i];
			var distance = other.p - linePoint;
			float numerator = Vector3.Dot(distance, other.n);
			float denominator = Vector3.Dot(lineDirection, other.n);
			if (denominator * denominator <= Mathf.Epsilon)
			{
				// Parallel
				if (numerator > 0.0f)
				{
					// Fail
					correctedDirection = Vector3.zero;
					return false;
				}
				continue;
			}

			// Clip the line against the plane
			if (denominator < 0.0f)
				tRight = Mathf.Min(tRight, numerator / denominator);
			else
				tLeft = Mathf.Max(tLeft, numerator / denominator);
			if (tLeft > tRight)
			{
				// Fail
				correctedDirection = Vector3.zero;
				return false;
			}
		}

		// Updates direction to the optimal value, i.e. as close as possible to optDirection,
		// taking the right bound when the line points along it and the left bound otherwise
		float t = Vector3.Dot(optimalDirection, lineDirection) > 0.0f ? tRight : tLeft;

		correctedDirection = linePoint + t * lineDirection;
		return true;
	}
	/// <summary>
	/// 3D counterpart of solveForClosestPoint2: clamp to maxSpeed, then resolve each violated plane
	/// in order; returns -1, or the failing index.
	/// </summary>
	private int solveForClosestPoint3(Vector3 optimalVelocity, float maxSpeed, out Vector3 correctedVelocity)
	{
		// Setup 'initial offset'
		correctedVelocity = optimalVelocity;

		// Clamp
		if (Vector3.Dot(correctedVelocity, correctedVelocity) > maxSpeed * maxSpeed)
			correctedVelocity = correctedVelocity.normalized * maxSpeed;

		// Find intersection
		for (int i = 0; i < cachedOrcas3Offset; ++i)
		{
			Orca3 orca = cachedOrcas3[i];
			float dist = Vector3.Dot(orca.normal, orca.point - correctedVelocity);
			if (dist > 0.0f)
			{
				// Solve constraints
				Vector3 result;
				if (solveForClosestPoint3(i, optimalVelocity, maxSpeed, out result))
					correctedVelocity = result;
				else
					return i; // Failed
			}
		}
		return -1;
	}
	/// <summary>
	/// Projects the desired velocity onto the plane. If that lands outside the speed sphere, it
	/// moves within the plane straight toward the circle center until it reaches the circle's
	/// radius.
	/// </summary>
	private bool solveForClosestPoint3(int orcaIndex, Vector3 optimalVelocity, float maxSpeed, out Vector3 correctedVelocity)
	{
		float maxSpeedSq = maxSpeed * maxSpeed;

		Orca3 orca = cachedOrcas3[orcaIndex];

		float pDotN = Vector3.Dot(orca.point, orca.normal);
		float pDotNSq = pDotN * pDotN;
		if (pDotNSq > maxSpeedSq)
		{
			correctedVelocity = Vector3.zero;
			return false;
		}

		float tSq = maxSpeedSq - pDotNSq;

		Vector3 centerToOrthogonalPoint = pDotN * orca.normal;

		correctedVelocity = optimalVelocity + Vector3.Dot(orca.point - optimalVelocity, orca.normal) * orca.normal;

		// Project back onto the max speed circle
		if (Vector3.Dot(correctedVelocity, correctedVelocity) > maxSpeedSq)
		{
			Vector3 ra = correctedVelocity - centerToOrthogonalPoint;
			float radialSq = Vector3.Dot(ra, ra);
			correctedVelocity = centerToOrthogonalPoint + Mathf.Sqrt(tSq / radialSq) * ra;
		}

		// Each earlier violated plane forces the result onto the line shared with it, solved
		// against planes before that one; the last such solve wins.
		for (int i = 0; i < orcaIndex; ++i)
		{
			Orca3 other = cachedOrcas3[i];
			Vector3 d2 = other.point - correctedVelocity;
			if (Vector3.Dot(other.normal, d2) > 0.0f)
			{
				var intersection = Vector3.Cross(other.normal, orca.normal);

				// Planes are parallel
				if (Vector3.Dot(intersection, intersection) <= Mathf.Epsilon)
				{
					correctedVelocity = Vector3.zero;
					return false;
				}
				Vector3 lineDirection = intersection.normalized;


				Vector3 linePoint;

				var lineNormal = Vector3.Cross(lineDirection, orca.normal);
				var planePoint = other.point - orca.point;

				var f = Vector3.Dot(planePoint, other.normal);
				var f2 = Vector3.Dot(lineNormal, other.normal);

				// From the plane's point, moving along lineNormal reaches the other plane, giving
				// a point on the shared line.
				linePoint = orca.point + (f / f2) * lineNormal;
				if (!solveForClosestPoint3(linePoint, lineDirection, i, optimalVelocity, maxSpeedSq, out correctedVelocity))
					return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Same sphere interval and clipping as the direction line solver, but it picks the point on
	/// the line nearest the desired velocity, clamped to the interval.
	/// </summary>
	private bool solveForClosestPoint3(Vector3 linePoint, Vector3 lineDirection, int orcaIndex, Vector3 optimalVelocity, float maxSpeedSq, out Vector3 correctedVelocity)
	{
		// "Solving for intersections with unit circle"
		float t = Vector3.Dot(linePoint, lineDirection);
		float n = t * t;

		float nSq = n + maxSpeedSq - Vector3.Dot(linePoint, linePoint);
		if (nSq < 0.0f)
		{
			correctedVelocity = Vector3.zero;
			return false;
		}
		float sqrt = Mathf.Sqrt(nSq);
		float tLeft = -t - sqrt;
		float tRight = -t + sqrt;

		for (int i = 0; i < orcaIndex; ++i)
		{
			Orca3 other = cachedOrcas3[i];

			Vector3 toConvex = other.point - linePoint;
			float numerator = Vector3.Dot(toConvex, other.normal);
			float denominator = Vector3.Dot(lineDirection, other.normal);
			if (denominator * denominator <= Mathf.Epsilon)
			{
				// Parallel
				if (numerator > 0.0f)
				{
					// Fail
					correctedVelocity = Vector3.zero;
					return false;
				}
				continue;
			}

			// Clip the line against the plane
			float distanceAlongLine = numerator / denominator;
			if (denominator < 0.0f)
				tRight = Mathf.Min(tRight, distanceAlongLine);
			else
				tLeft = Mathf.Max(tLeft, distanceAlongLine);
			if (tLeft > tRight)
			{
				// Fail
				correctedVelocity = Vector3.zero;
				return false;
			}
		}

		// Closest point on the line to the optimal velocity
		Vector3 toOptimal = optimalVelocity - linePoint;
		float distAlongLine = Vector3.Dot(lineDirection, toOptimal);
		distAlongLine = Mathf.Clamp(distAlongLine, tLeft, tRight);
		correctedVelocity = linePoint + distAlongLine * lineDirection;
		return true;
	}

	/// <summary>
	/// Rebuilds the public cone list from scratch for every other car within avoidanceDistance.
	/// </summary>
	private void cacheRvosRacers()
	{
		cachedRvos2.Clear();

		RaceCarService raceCarService = RaceCarService.Instance;
		List<RaceCar> raceCars = raceCarService.raceCars;
		int raceCarCount = raceCars.Count;

		for (int i = 0; i < raceCarCount; ++i)
		{
			RaceCar other = raceCars[i];
			if (other == owner) continue;

			// Calculate RVO
			Rvo2 result2 = Rvo2.none; ;
			if (calculateRvo2(other, ref result2))
				cachedRvos2.Add(result2);
		}
	}
	/// <summary>
	/// Builds a velocity-obstacle cone in the local horizontal plane: apex, port and starboard edge
	/// directions, plus the positions and velocities used.
	/// </summary>
	private bool calculateRvo2(RaceCar other, ref Rvo2 output)
	{
		// Initialize
		output.avoider = other;

		// Toggle squared distance to save on number of calculations
		float avoidanceDistanceSq = TrailsSettings.raceCarAI.avoidanceDistance
			* TrailsSettings.raceCarAI.avoidanceDistance;

		// Toggle AI properties
		float avoidanceHorizon = 1.0f / TrailsSettings.raceCarAI.avoidanceHorizon;


		// Calculate relative self position (constant)
		Vector3 selfBarrierPositionLocal = transform.InverseTransformPoint(transform.position);
		// The car's own position is its local origin, so this is zero and relativePosition equals
		// the other car's local position.
		Vector2 selfPositionXZ = Vector2x.swapYZ(selfBarrierPositionLocal);

		// Calculate relative other position
		Vector3 otherBarrierPositionLocal = transform.InverseTransformPoint(other.transform.position);
		Vector2 otherPositionXZ = Vector2x.swapYZ(otherBarrierPositionLocal);

		Vector2 relativePosition = otherPositionXZ - selfPositionXZ;
		float distanceSq = relativePosition.sqrMagnitude;
		if (distanceSq > avoidanceDistanceSq)
			return false;

		// Calculate other velocity
		Vector3 velocityOtherLocal = transform.InverseTransformVector(other.rigidbodyRef.velocity);
		Vector2 velocityOtherXZ = Vector2x.swapYZ(velocityOtherLocal);
		Vector3 velocityOtherOptimalLocal = transform.InverseTransformVector(other.avoidance.optimal);
		Vector2 velocityOtherOptimalXZ = Vector2x.swapYZ(velocityOtherOptimalLocal);

		// Calculate self velocity
		Vector3 velocitySelfLocal = transform.InverseTransformVector(owner.rigidbodyRef.velocity);
		Vector2 velocitySelfXZ = Vector2x.swapYZ(velocitySelfLocal);
		Vector3 velocitySelfOptimalLocal = transform.InverseTransformVector(optimal);
		Vector2 velocitySelfOptimalXZ = Vector2x.swapYZ(velocitySelfOptimalLocal);

		// Calculate RVO
		Vector2 e = (velocitySelfXZ + velocityOtherXZ) * 0.5f;

		float avoidanceRadius = getColliderRadius(owner.barrierCollider) * TrailsSettings.raceCarAI.avoidanceRadius;

		// Recalculate otherDirectionXZ more accurately (since in XZ-space)
		Vector3 directionOtherLocal = transform.InverseTransformVector(other.transform.forward);
		Vector2 directionOtherXZ = Vector2x.swapYZ(directionOtherLocal);
		Vector2 othertargetup = Vector2.right;
		if (velocitySelfXZ.sqrMagnitude >= 1)
		{
			othertargetup = velocitySelfXZ.normalized;
			othertargetup = new Vector2(-othertargetup.y, othertargetup.x);
		}
		float otherProjectColliderHeight = Mathf.Abs(
			0.5f *
			(Vector2.Dot(directionOtherXZ * getColliderHeight(other.barrierCollider), othertargetup))
			) + getColliderRadius(other.barrierCollider);

		float otherCombinedRadius = otherProjectColliderHeight * TrailsSettings.raceCarAI.avoidanceRadius;

		float combinedRadius = avoidanceRadius + otherCombinedRadius;
		float distanceLength = relativePosition.magnitude;
		Vector2 tempDirection = relativePosition / distanceLength;

		// Set Rvo2 properties
		output.combinedRadius = combinedRadius;
		output.selfPosition2 = selfPositionXZ;
		output.selfVelocity2 = velocitySelfXZ;
		output.otherPosition2 = otherPositionXZ;
		output.otherVelocity2 = velocityOtherXZ;
		output.averageVelocity = e;
		output.relativePosition = relativePosition;

		// Not overlapping: the cone's half-angle is asin(r/d). Example: relative (0,10), r 5 gives
		// angle 90° and half-angle 30°, so starboard is (0.5,0.866), port is (-0.5,0.866), and
		// angleMul2 = sin 60° = 0.866.
		if (Vector2.Dot(relativePosition, relativePosition) > combinedRadius * combinedRadius)
		{
			float angle = Mathf.Atan2(relativePosition.y, relativePosition.x);
			float halfAngle = Mathf.Asin(combinedRadius / distanceLength);
			output.starboard = new Vector2(Mathf.Cos(angle - halfAngle), Mathf.Sin(angle - halfAngle));
			output.port = new Vector2(Mathf.Cos(angle + halfAngle), Mathf.Sin(angle + halfAngle));
			float angleMul2 = 2 * Mathf.Sin(halfAngle) * Mathf.Cos(halfAngle);

			// The sign of the optimal relative velocity against the relative position picks which
			// edge the apex slides along. The apex is then pulled back along the direction to the
			// other car by horizon·d/r.
			if (Vector2x.Determinant(relativePosition, velocitySelfOptimalXZ - velocityOtherOptimalXZ) > 0.0f)
			{
				float t2 = 0.5f * Vector2x.Determinant(
					velocitySelfXZ - velocityOtherXZ,
					output.port) / angleMul2;

				output.apex = velocityOtherXZ + t2 * output.starboard - avoidanceHorizon * distanceLength / combinedRadius * tempDirection;
			}
			else
			{
				float t2 = 0.5f * Vector2x.Determinant(
					velocitySelfXZ - velocityOtherXZ,
					output.starboard) / angleMul2;

				output.apex = velocityOtherXZ + t2 * output.port - avoidanceHorizon * distanceLength / combinedRadius * tempDirection;
			}
		}
		else
		{
			// Overlapping: the apex moves away from the other car by the inverse horizon plus half
			// the overlap per physics step. With r 5, d 4, step 0.02 and inverse horizon 0.5, that
			// is 0.5 + 25 = 25.5. Both edges point straight along the line between the cars.
			output.apex = e - (avoidanceHorizon + 0.5f * (combinedRadius - distanceLength) / (Time.fixedDeltaTime)) * tempDirection;
			output.starboard = tempDirection;
			output.port = -output.starboard;
		}

		return true;
	}
}
