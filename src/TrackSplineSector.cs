/*
 * Represents one stretch of track between two spline segment metas as a component that also runs
 * in edit mode and is kept out of the Add Component menu, and provides searches over the graph
 * that sectors form through their forwards and backwards arrays. CreateGameObject walks a chain of
 * single-successor segments to choose a sector's end. It leaves index, neighbours, length and
 * progress for the caller to fill. calculateProgress maps a world position onto the sector's
 * progress range, and the gizmo methods draw the chain and its links while it is selected. The
 * nested walkers and path finders advance one step per Walk call until Walk returns false; results
 * are then read from current, ConstructPath, Dead or Paths.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using FluffyUnderware.Curvy;

[ExecuteInEditMode]
[AddComponentMenu("")]
public class TrackSplineSector : MonoBehaviour
{
    /// <summary>
    /// The sector runs from startMeta to endMeta by following each segment's first forward link;
    /// containsOnlyDisabledSegments and DrawGizmosSpline rely on that chain reaching endMeta.
    /// </summary>
    [ReadOnly]
    public TrackSplineSegment startMeta;

    /// <summary>
    /// The positions and rotations are copied once in CreateGameObject, while planeStart and
    /// planeEnd read the metas live, so the two can differ if the metas move afterwards.
    /// </summary>
    [ReadOnly]
    public Vector3 startPosition;

    [ReadOnly]
    public Quaternion startRotation;

    [ReadOnly]
    public TrackSplineSegment endMeta;

    [ReadOnly]
    public Vector3 endPosition;

    [ReadOnly]
    public Quaternion endRotation;

    /// <summary>
    /// The path finders use this value to address their own arrays, so it must equal the sector's
    /// position in the array passed to them.
    /// </summary>
    [ReadOnly]
    public int index;

    /// <summary>
    /// Links to neighbouring sectors. The walkers treat null forwards as having no successors,
    /// while DeadEndFinder treats null forwards as a dead end.
    /// </summary>
    [ReadOnly]
    public TrackSplineSector[] backwards;

    [ReadOnly]
    public TrackSplineSector[] forwards;

    /// <summary>
    /// ExhaustivePathFinder.ProcessPath adds this value to a path's cost.
    /// </summary>
    [ReadOnly]
    public float length;

    /// <summary>
    /// calculateProgress maps the start and end control points' TF onto this range, so a point
    /// halfway in TF gets the midpoint of the range.
    /// </summary>
    [ReadOnly]
    public float progressStart;

    [ReadOnly]
    public float progressEnd;

    /// <summary>
    /// A plane through the start meta whose normal is the meta's local forward axis; planeEnd does
    /// the same at the end meta.
    /// </summary>
    public Plane planeStart
    {
        get
        {
            return new Plane(startMeta.rotation * Vector3.forward, startMeta.position);
        }
    }

    public Plane planeEnd
    {
        get
        {
            return new Plane(endMeta.rotation * Vector3.forward, endMeta.position);
        }
    }

    /// <summary>
    /// True when the end control point belongs to a Curvy connection or its spline is closed.
    /// </summary>
    public bool shouldHaveSomeConnections()
    {
		return (endMeta.segment.Connection != null || endMeta.segment.Spline.Closed);
    }

    public bool shouldHaveForwardConnections()
    {
        return shouldHaveForwardConnections(endMeta.segment);
    }

    /// <summary>
    /// Returns true as soon as any other control point in the same connection has a compatible
    /// heading: this one Plus with the other Minus or Auto, or the other Minus with this one Plus
    /// or Auto. For example, this one Auto with the other Minus gives true, while both Auto gives
    /// false. With no connection the result is false.
    /// </summary>
    public static bool shouldHaveForwardConnections(CurvySplineSegment controlPoint)
    {
        if (controlPoint.Connection == null)
        {
            return false;
        }

        foreach (CurvySplineSegment cps in controlPoint.Connection.ControlPoints)
        {
            // The control point itself is skipped if it appears in the connection's list.
            if (cps == controlPoint)
            {
                continue;
            }

            bool moreThenTwo = controlPoint.FollowUpHeading == ConnectionHeadingEnum.Plus &&
                                (cps.FollowUpHeading == ConnectionHeadingEnum.Minus ||
                                    cps.FollowUpHeading == ConnectionHeadingEnum.Auto);
            bool twoCandidates = cps.FollowUpHeading == ConnectionHeadingEnum.Minus &&
                                    (controlPoint.FollowUpHeading == ConnectionHeadingEnum.Plus ||
                                        controlPoint.FollowUpHeading == ConnectionHeadingEnum.Auto);

            if (moreThenTwo || twoCandidates)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps along NextControlPoint from the start control point and tests each point, including
    /// the start, until the end control point is reached. The end only matches when includeLastCp
    /// is set. Because this is a do-while, the start is always tested, even when it equals the end.
    /// </summary>
    public bool withinControlPointRange(CurvySplineSegment searchSegmentCp, bool includeLastCp)
    {
        var next = startMeta.segment;

        do
        {
            if (searchSegmentCp == next)
            {
                return true;
            }

            // The loop ends only when it reaches the end control point, so the end must be
            // reachable from the start on the same spline.
            next = next.NextControlPoint;
        } while (next != endMeta.segment);

        if (includeLastCp && searchSegmentCp == endMeta.segment)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the nearest TF on the start control point's spline, clamps it between the start and
    /// end TFs, then maps it linearly into the progress range. Example: with start TF 0.2, end TF
    /// 0.4 and a nearest TF of 0.3, the linear progress is 0.5, and with progress 10 to 20 the
    /// result is 15. A point past either end gets that end's progress.
    /// </summary>
    public TrackSplineSector calculateProgress(Vector3 position, ref float currentProgress)
    {
        float tf = startMeta.segment.Spline.GetNearestPointTF(position);

        if (tf < startMeta.segment.TF)
        {
            tf = startMeta.segment.TF;
        }
        else if (tf > endMeta.segment.TF)
        {
            tf = endMeta.segment.TF;
        }

        // Mathf.InverseLerp returns 0 when the two TFs are equal, which yields progressStart.
        float linearProgress = Mathf.InverseLerp(startMeta.segment.TF, endMeta.segment.TF, tf);

        currentProgress = Mathf.Lerp(progressStart, progressEnd, linearProgress);

        return this;
    }

    /// <summary>
    /// Drawn only while the object is selected: first yellow links to the forward sectors, then the
    /// cyan chain of segments.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        DrawGizmosConnections();
        DrawGizmosSpline();
    }

    /// <summary>
    /// Draws a green line from start to end when forwards has been assigned, and a red one
    /// otherwise.
    /// </summary>
    void DrawGizmosDiagnostic()
    {
        Gizmos.color = forwards != null ? Color.green : Color.red;
        Gizmos.DrawLine(startMeta.segment.position, endMeta.segment.position);
    }

    /// <summary>
    /// Each line runs from this sector's end control point to the start control point of one
    /// forward sector.
    /// </summary>
    void DrawGizmosConnections()
    {
        if (forwards != null)
        {
            Gizmos.color = Color.yellow;
            for (int i = 0; i < forwards.Length; i++)
            {
                TrackSplineSector sector = forwards[i];
                Gizmos.DrawLine(endMeta.segment.position, sector.startMeta.segment.position);
            }
        }
    }

    void DrawGizmosSpline()
    {
        Gizmos.color = Color.cyan;
        // Follows the first forward segment until endMeta. The loop variable is advanced in the
        // body, and a missing or empty forwards array stops the drawing early.
        for (TrackSplineSegment start = startMeta; start != endMeta; /* handled in main */)
        {
            var forwards = start.forwards;

            if (forwards == null)
            {
                break;
            }

            if (forwards.Length < 1)
            {
                break;
            }

            var next = forwards[0];
            Gizmos.DrawLine(start.segment.position, next.segment.position);
            start = next;
        }
    }

    /// <summary>
    /// Creates a sector game object by walking forwards from the start segment
    /// until a junction, a dead end or the query end is reached.
    /// </summary>
    /// <returns>The game object.</returns>
    /// <param name="splineMetaStart">Spline meta start.</param>
    /// <param name="queryMetaEnd">Query meta end.</param>
    public static TrackSplineSector CreateGameObject(
        TrackSplineSegment splineMetaStart,
        TrackSplineSegment queryMetaEnd = null)
    {
        // Equal arguments are rejected before any walking, including a null start with the default
        // null end.
        if (splineMetaStart == queryMetaEnd)
        {
            throw new System.Exception("Trying to create single node sector. Not currently supported. Do we want to support this?");
        }

        // walk_length counts the steps taken, so the loop-back test below ignores the first pass,
        // when walker still equals the start.
        int walk_length = 0;
        TrackSplineSegment walker = splineMetaStart;
        while (true)
        {
            var forwards = walker.forwards;

            // can't find more control points to go to.
            if (forwards == null || forwards.Length < 1)
            {
                // A segment with no forwards becomes the sector's last segment.
                break;
            }

            // has multiple forward control points, cannot combine further
            if (forwards.Length > 1)
            {
                // A branching segment also becomes the sector's last segment, so the junction ends
                // the sector.
                break;
            }

            var candidateNext = forwards[0];

            // candidate Next has joins from multiple control points.
            if (candidateNext.backwards != null && candidateNext.backwards.Length > 1)
            {
                // A merge point is not included; the sector ends on the segment just before it.
                break;
            }

            // next candidate is the stop control point.
            if (candidateNext == queryMetaEnd)
            {
                // The query end is likewise not included, so endMeta becomes the segment just
                // before it.
                break;
            }

            // for some reason we haven't stopped, and we're at the end node.
            if (walk_length > 0 && splineMetaStart == walker)
            {
                // This is reached after going round a closed chain with no junctions; the sector
                // then ends back on its own start segment.
                break;
            }

            // Continue onwards fall through
            walker = candidateNext;
            // Example: for segments A, B and C where C has two backwards links, starting at A the
            // walk steps to B, stops when it sees C, and the sector spans A to B.
            walk_length++;
        }

        // Only the metas and their cached transforms are set here. index, forwards, backwards,
        // length and progress keep their default values.
        GameObject prefab = new GameObject("TrackSplineSector");

        TrackSplineSector createdSector = prefab.AddComponent<TrackSplineSector>();

        createdSector.startMeta = splineMetaStart;
        createdSector.endMeta = walker;

        createdSector.startPosition = createdSector.startMeta.position;
        createdSector.startRotation = createdSector.startMeta.rotation;
        createdSector.endPosition = createdSector.endMeta.position;
        createdSector.endRotation = createdSector.endMeta.rotation;

        // Places the new object at the start meta's position and rotation.
        prefab.transform.SetPositionAndRotation(createdSector.startPosition, createdSector.startRotation);

        return createdSector;
    }

    /// <summary>
    /// Checks the start segment and then each segment along the first forward link, up to and
    /// including endMeta. Any segment that is not Disabled gives false.
    /// </summary>
    public bool containsOnlyDisabledSegments()
    {
        // cache property for performance.
        TrackSplineSegment segment = startMeta;

        if (segment.connectionType != TrackSplineSegment.ConnectionMeta.Disabled)
        {
            return false;
        }

        while (segment != endMeta)
        {
            var forwards = segment.forwards;

            if (forwards == null)
            {
                // A chain that breaks before endMeta throws instead of returning false.
                throw new System.Exception("containsOnlyDisabledSegments - forwards == null");
            }

            if (forwards.Length < 1)
            {
                throw new System.Exception("containsOnlyDisabledSegments - forwards.Length < 1");
            }

            segment = forwards[0];

            if (segment.connectionType != TrackSplineSegment.ConnectionMeta.Disabled)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Depth-first traversal over forwards links that advances one sector per Walk call, typically
    /// driven by a loop such as while (walker.Walk(f)) {}.
    /// </summary>
    public class DepthFirstWalker
    {
        Stack<TrackSplineSector> open = new Stack<TrackSplineSector>();
        List<TrackSplineSector> visited = new List<TrackSplineSector>();

        public DepthFirstWalker(TrackSplineSector start)
        {
            if (start == null)
            {
                throw new System.Exception();
            }

            open.Push(start);
        }

        /// <summary>
        /// The collections are cleared before the null check, so a null start leaves the walker
        /// empty and finished when the exception is thrown.
        /// </summary>
        public void Reset(TrackSplineSector start)
        {
            open.Clear();
            visited.Clear();

            if (start == null)
            {
                throw new System.Exception();
            }

            open.Push(start);
        }

        public TrackSplineSector current
        {
            get
            {
                return visited.Count > 0 ? visited[visited.Count - 1] : null;
            }
        }

        public bool finished
        {
            get
            {
                return open.Count == 0;
            }
        }

        public bool walking
        {
            get
            {
                return open.Count > 0;
            }
        }

        /// <summary>
        /// Pops one sector, records it as current and lets expansion decide whether to continue.
        /// Returns false when nothing is open, when expansion is null or when expansion returns
        /// false. In that last case, unvisited sectors may still be open, so finished can be false.
        /// Otherwise it returns whether more sectors remain.
        /// </summary>
        public bool Walk(Func<TrackSplineSector, bool> expansion)
        {
            if (finished)
            {
                return false;
            }

            if (expansion == null)
            {
                return false;
            }

            visited.Add(open.Pop());

            if (!expansion(current))
            {
                return false;
            }

            if (current.forwards == null)
            {
                return walking;
            }

            // Sectors already visited or already waiting are skipped, so each sector is processed
            // at most once per run. Because open is a stack, the last forward pushed is taken
            // next.
            foreach (TrackSplineSector sector in current.forwards)
            {
                if (visited.Contains(sector))
                {
                    continue;
                }

                if (open.Contains(sector))
                {
                    continue;
                }

                open.Push(sector);
            }

            return walking;
        }
    }

    /// <summary>
    /// Works like DepthFirstWalker but uses a queue, so sectors are taken in order of their step
    /// distance from the start, and each sector's forwards in array order.
    /// </summary>
    public class BreadthFirstWalker
    {
        Queue<TrackSplineSector> open = new Queue<TrackSplineSector>();
        List<TrackSplineSector> visited = new List<TrackSplineSector>();

        public BreadthFirstWalker(TrackSplineSector start)
        {
            if (start == null)
            {
                throw new System.Exception();
            }

            open.Enqueue(start);
        }

        public void Reset(TrackSplineSector start)
        {
            open.Clear();
            visited.Clear();

            if (start == null)
            {
                throw new System.Exception();
            }

            open.Enqueue(start);
        }

        public TrackSplineSector current
        {
            get
            {
                return visited.Count > 0 ? visited[visited.Count - 1] : null;
            }
        }

        public bool finished
        {
            get
            {
                return open.Count == 0;
            }
        }

        public bool walking
        {
            get
            {
                return open.Count > 0;
            }
        }

        public bool Walk(Func<TrackSplineSector, bool> expansion)
        {
            if (finished)
            {
                return false;
            }

            if (expansion == null)
            {
                return false;
            }

            visited.Add(open.Dequeue());

            if (!expansion(current))
            {
                return false;
            }

            if (current.forwards == null)
            {
                return walking;
            }

            foreach (TrackSplineSector sector in current.forwards)
            {
                if (visited.Contains(sector))
                {
                    continue;
                }

                if (open.Contains(sector))
                {
                    continue;
                }

                open.Enqueue(sector);
            }

            return walking;
        }
    }

    /// <summary>
    /// Best-first search over sectors addressed by array position, using a caller-supplied step
    /// cost and goal estimate. Each Walk expands one sector. After Walk returns false, foundGoal
    /// tells whether the goal was reached and ConstructPath rebuilds the route.
    /// </summary>
    public class HeuristicPathFinder
    {
        /// <summary>
        /// Per-sector bookkeeping. origin is the predecessor index on the best route found so far,
        /// or -1. depth counts the sectors on that route, including this one. cost is the
        /// accumulated step cost from the start. estimate is that cost plus the guess to the goal,
        /// and it decides which sector is expanded next.
        /// </summary>
        private struct Heuristic
        {
            public int origin;
            public int depth;

            public float cost;
            public float estimate;

            public Heuristic(int origin, int depth, float cost, float estimate)
            {
                this.origin = origin;
                this.depth = depth;
                this.cost = cost;
                this.estimate = estimate;
            }

            /// <summary>
            /// Resets every entry to unreached and seeds the start with cost 0 and depth 1. The
            /// start's estimate stays infinite, which does not matter because the start is the only
            /// open entry at first.
            /// </summary>
            public static Heuristic[] Setup(Heuristic[] heuristics, int start)
            {
                for (int i = 0; i < heuristics.Length; i++)
                {
                    heuristics[i].cost = float.PositiveInfinity;
                    heuristics[i].estimate = float.PositiveInfinity;
                    heuristics[i].origin = -1;
                    heuristics[i].depth = 0;
                }

                heuristics[start].cost = 0;
                heuristics[start].depth = 1; // because goal is 1, need to count itself.

                return heuristics;
            }
        }

        private int goal;

        private Heuristic[] heuristics;
        private TrackSplineSector[] sectors;

        private List<int> visited;
        private List<int> open;

        /// <summary>
        /// A start or goal out of range throws. The arrays are sized to the sector count and reused
        /// by Reset.
        /// </summary>
        public HeuristicPathFinder(TrackSplineSector[] sectors, int start, int goal)
        {
            if (sectors == null)
            {
                throw new System.Exception();
            }

            if (start < 0 || start >= sectors.Length)
            {
                throw new System.Exception();
            }

            if (goal < 0 || goal >= sectors.Length)
            {
                throw new System.Exception();
            }

            this.sectors = sectors;
            this.goal = goal;

            heuristics = Heuristic.Setup(new Heuristic[sectors.Length], start);

            visited = new List<int>(sectors.Length);
            open = new List<int>(sectors.Length);

            open.Add(start);
        }

        /// <summary>
        /// Reuses the arrays from construction, so the set of sectors stays the same; only start
        /// and goal are replaced.
        /// </summary>
        public void Reset(int start, int goal)
        {
            if (sectors == null)
            {
                throw new System.Exception();
            }

            if (start < 0 || start >= sectors.Length)
            {
                throw new System.Exception();
            }

            if (goal < 0 || goal >= sectors.Length)
            {
                throw new System.Exception();
            }

            this.goal = goal;

            Heuristic.Setup(heuristics, start);

            visited.Clear();
            open.Clear();

            open.Add(start);
        }

        /// <summary>
        /// True only when the most recently visited index is the goal; Walk stops as soon as it
        /// visits the goal.
        /// </summary>
        public bool foundGoal
        {
            get
            {
                return visited.Count > 0 ? goal == visited[visited.Count - 1] : false;
            }
        }

        public int currentIndex
        {
            get
            {
                return visited.Count > 0 ? visited[visited.Count - 1] : -1;
            }
        }

        public TrackSplineSector current
        {
            get
            {
                return visited.Count > 0 ? sectors[visited[visited.Count - 1]] : null;
            }
        }

        public bool finished
        {
            get
            {
                return open.Count == 0;
            }
        }

        public bool walking
        {
            get
            {
                return open.Count > 0;
            }
        }

        public bool Walk(Func<TrackSplineSector, TrackSplineSector, float> cost, Func<TrackSplineSector, TrackSplineSector, float> estimate)
        {
            if (finished)
            {
                return false;
            }

            if (cost == null)
            {
                return false;
            }

            if (estimate == null)
            {
                return false;
            }

            // A linear scan for the lowest estimate. On a tie the earlier entry wins, which is the
            // lower index because open is kept sorted.
            int best = 0;
            for (int i = 1; i < open.Count; i++)
            {
                if (heuristics[open[i]].estimate < heuristics[open[best]].estimate)
                {
                    best = i;
                }
            }

            visited.Add(open[best]);
            open.RemoveAt(best);

            // Clearing open makes finished true so ConstructPath can run. If start equals goal,
            // the search ends on the first call with a one-sector path.
            if (currentIndex == goal)
            {
                open.Clear();
                return false;
            }

            TrackSplineSector[] forwards = current.forwards;

            if (forwards == null)
            {
                return walking;
            }

            for (int i = 0; i < forwards.Length; i++)
            {
                TrackSplineSector neighbor = forwards[i];

                // Visited sectors are final and are never updated again.
                if (visited.Contains(neighbor.index))
                {
                    continue;
                }

                // The sector's index field addresses heuristics here, which is why index must
                // match the sector's array position.
                float newCost = heuristics[current.index].cost + cost(current, neighbor);

                if (!open.Contains(neighbor.index))
                {
                    // open stays sorted by index: the complement of a negative BinarySearch result
                    // is the insertion point, which keeps later searches and the tie rule valid.
                    int index = open.BinarySearch(neighbor.index);

                    if (index < 0)
                    {
                        index = ~index;
                    }

                    open.Insert(index, neighbor.index);
                }
                else if (newCost >= heuristics[neighbor.index].cost)
                {
                    // A neighbour that is already open is only updated when the new route is
                    // strictly cheaper. A newly opened neighbour is always updated, since its cost
                    // was infinite.
                    continue;
                }

                // depth follows the chosen predecessor so ConstructPath knows the path length.
                heuristics[neighbor.index].depth = heuristics[current.index].depth + 1;

                heuristics[neighbor.index].cost = newCost;

                heuristics[neighbor.index].estimate = newCost + estimate(neighbor, sectors[goal]);

                heuristics[neighbor.index].origin = current.index;
            }

            return walking;
        }

        /// <summary>
        /// Returns null until the search has finished on the goal. It then follows origin links
        /// back from the goal, filling the array from the end. Example: start 3, then 5, then goal
        /// 8 gives depth 3; slots 2, 1 and 0 receive 8, 5 and 3, and the crawler reaches -1 just as
        /// the loop ends.
        /// </summary>
        public TrackSplineSector[] ConstructPath()
        {
            if (!finished)
            {
                return null;
            }

            if (!foundGoal)
            {
                return null;
            }

            int crawler = goal;

            TrackSplineSector[] path = new TrackSplineSector[heuristics[crawler].depth];

            for (int i = 1; i <= path.Length; i++)
            {
                path[path.Length - i] = sectors[crawler];
                crawler = heuristics[crawler].origin;
            }

            return path;
        }
    }

    /// <summary>
    /// A depth-first walk that, on meeting a sector with null forwards, marks that sector dead and
    /// spreads the mark backwards to sectors with no other live way forward. Dead, Dying, Open and
    /// Visited return copies of the internal collections.
    /// </summary>
    public class DeadEndFinder
    {
        Stack<TrackSplineSector> open = new Stack<TrackSplineSector>();
        List<TrackSplineSector> visited = new List<TrackSplineSector>();
        Stack<TrackSplineSector> dying = new Stack<TrackSplineSector>();
        List<TrackSplineSector> dead = new List<TrackSplineSector>();

        /// <summary>
        /// The start must have both forwards and backwards links, or construction throws.
        /// </summary>
        public DeadEndFinder(TrackSplineSector start)
        {
            if (start == null)
            {
                throw new System.Exception("TrackSplineSector - is null.");
            }

            if (start.forwards == null || start.forwards.Length == 0)
            {
                throw new System.Exception(start.name + " - has no forwards connections.");
            }

            if (start.backwards == null || start.backwards.Length == 0)
            {
                throw new System.Exception(start.name + " - has no backwards connections.");
            }

            open.Push(start);
        }

        /// <summary>
        /// Stack.ToArray lists the top of the stack first.
        /// </summary>
        public TrackSplineSector[] Open
        {
            get
            {
                return open.ToArray();
            }
        }

        public TrackSplineSector[] Visited
        {
            get
            {
                return visited.ToArray();
            }
        }

        public TrackSplineSector[] Dying
        {
            get
            {
                return dying.ToArray();
            }
        }

        public TrackSplineSector[] Dead
        {
            get
            {
                return dead.ToArray();
            }
        }

        public void Reset(TrackSplineSector start)
        {
            open.Clear();
            visited.Clear();
            dying.Clear();
            dead.Clear();

            if (start == null)
            {
                throw new System.Exception("TrackSplineSector - is null.");
            }

            if (start.forwards == null || start.forwards.Length == 0)
            {
                throw new System.Exception(start.name + " - has no forwards connections.");
            }

            if (start.backwards == null || start.backwards.Length == 0)
            {
                throw new System.Exception(start.name + " - has no backwards connections.");
            }

            open.Push(start);
        }

        public bool finished
        {
            get
            {
                return open.Count == 0;
            }
        }

        public bool walking
        {
            get
            {
                return open.Count > 0;
            }
        }

        public bool Walk()
        {
            if (finished)
            {
                return false;
            }

            TrackSplineSector front = open.Pop();

            visited.Add(front);

            TrackSplineSector[] frontForwards = front.forwards;

            // Only a null forwards array counts as a dead end. An empty array takes the else
            // branch and adds nothing to open.
            if (frontForwards == null)
            {
                // we've by definition, surely found a dead end.
                dying.Push(front);

                // Propagation finishes within this single Walk call and moves backwards through
                // any sectors, whether visited or not.
                do
                {
                    // whatever is at the front is officially dead.
                    front = dying.Pop();

                    // A sector with at most one forward is marked dead without checking that
                    // forward. A sector with several forwards needs every one of them already in
                    // dead.
                    bool isDying = true;

                    // if we find something that hasn't been declared dead, nothing is dying.
                    // this is an or combination of all the forwards, which we can only add to dead if they're all dead.
                    if (front.forwards != null && front.forwards.Length > 1)
                    {
                        for (int i = 0; i < front.forwards.Length; ++i)
                        {
                            TrackSplineSector forward_sector = front.forwards[i];

                            if (!dead.Contains(forward_sector))
                            {
                                isDying = false;
                                break;
                            }
                        }
                    }

                    if (isDying)
                    {
                        dead.Add(front);

                        // Every predecessor is queued to be tested. Example: X forwards to Y and
                        // W, Y forwards to Z, and Z has null forwards. Z and then Y are marked
                        // dead, but X stays alive while W is not dead, so propagation stops there.
                        int numberOfBackwards = front.backwards != null ? front.backwards.Length : 0;
                        for (int i = 0; i < numberOfBackwards; ++i)
                        {
                            TrackSplineSector back_sector = front.backwards[i];
                            dying.Push(back_sector);
                        }
                    }
                } while (dying.Count > 0);
            }
            else
            {
                // Otherwise the sector is expanded as in DepthFirstWalker, skipping sectors that
                // are visited or already open.
                for (int i = 0; i < frontForwards.Length; i++)
                {
                    TrackSplineSector sector = frontForwards[i];

                    if (visited.Contains(sector))
                    {
                        continue;
                    }

                    if (open.Contains(sector))
                    {
                        continue;
                    }

                    open.Push(sector);
                }
            }

            return walking;
        }
    }

    /// <summary>
    /// Depth-first enumeration of routes that leave start and lead back to it. The open stack holds
    /// the current route, and counters holds which forward each sector on it is trying. Each time a
    /// sector's chosen forward is start, the stack is recorded as a path.
    /// </summary>
    public class ExhaustivePathFinder
    {
        Stack<int> open;

        /// <summary>
        /// counters[i] is the forward index being tried at sector i. It is set to 0 when the sector
        /// is pushed, and to -1 just before the sector is popped for having no forwards left.
        /// </summary>
        int[] counters;

        // immutable
        TrackSplineSector[] sectors;

        /// <summary>
        /// Holds the recorded paths; Paths returns a copy.
        /// </summary>
        List<TrackSplinePath> output;

        int start;

        public ExhaustivePathFinder(TrackSplineSector[] sectors, int start)
        {
            if (sectors == null)
            {
                throw new System.Exception();
            }

            if (start < 0 || start >= sectors.Length)
            {
                throw new System.Exception();
            }

            this.sectors = sectors;

            counters = new int[sectors.Length];

            output = new List<TrackSplinePath>();

            open = new Stack<int>(sectors.Length);

            this.start = start;

            open.Push(start);

            // Only the start's counter is reset here; other counters are reset when their sectors
            // are pushed.
            counters[start] = 0;
        }

        public void Reset(int start)
        {
            if (sectors == null)
            {
                throw new System.Exception();
            }

            if (start < 0 || start >= sectors.Length)
            {
                throw new System.Exception();
            }

            output.Clear();
            open.Clear();

            this.start = start;

            open.Push(start);

            counters[start] = 0;
        }

        public bool Finished
        {
            get
            {
                return open.Count == 0;
            }
        }

        public bool Walking
        {
            get
            {
                return open.Count > 0;
            }
        }

        public TrackSplinePath[] Paths
        {
            get
            {
                return output.ToArray();
            }
        }

        /// <summary>
        /// Pops the current sector off the stack.
        /// If there are no sectors to look at, it will be null.
        /// </summary>
        /// <returns>The popped sector.</returns>
        public TrackSplineSector Pop()
        {
            if (open.Count > 0)
            {
                return sectors[open.Pop()];
            }

            return null;
        }

        /// <summary>
        /// Walks the search space, once this method returns false, the Paths property can be read which contains all the paths.
        /// </summary>
        public bool Walk()
        {
            if (Finished)
            {
                return false;
            }

            TrackSplineSector candidateSector = null;

            // The top of the stack is the sector being extended. It is peeked rather than popped,
            // so it stays on the route.
            TrackSplineSector current = sectors[open.Peek()];

            // found some sectors to look at.
            if (current.forwards != null && current.forwards.Length > 0)
            {
                // Takes the forward selected by this sector's counter. Only UnwindStack advances
                // the counter.
                candidateSector = current.forwards[counters[current.index]];
            }
            else
            {
                // hit a bump, unwind until we found one to go onto.
                candidateSector = UnwindStack();
            }

			// Processing a route
			if (candidateSector != null && start == candidateSector.index)
			{
                // The start is not pushed again; the recorded path ends on the current sector,
                // whose forward leads back to start.
                ProcessPath();

                // This pops the current sector, so the search continues from its parent's next
                // forward. The candidate from this unwind is pushed below without the start and
                // open checks.
                candidateSector = UnwindStack();
			}
			else if (candidateSector != null && open.Contains(candidateSector.index))
			{
				// Reaching a sector already on the route, other than the start, means a loop that
				// avoids the start, and the walk throws.
				throw new System.Exception("Data Error - Trying to open node, but it is already open. Probably caused by track looping back on itself.");
			}

			// A null candidate means the unwind emptied the stack, and Walk then returns false.
			if (candidateSector != null)
			{
				counters[candidateSector.index] = 0;
				open.Push(candidateSector.index);
			}

            return Walking;
        }

        /// <summary>
        /// Stack.ToArray lists the top first, so reading it backwards puts start first, and the
        /// cost is the sum of the sectors' length fields. Example: 0 forwards to 1 and 1 forwards
        /// to 0, from start 0. 1 is pushed, and its forward is start, so [0, 1] is recorded with
        /// cost length0 + length1. Unwinding then finds 0 has no other forward, empties the stack
        /// and ends the walk.
        /// </summary>
        private void ProcessPath()
        {
            int[] unwound = open.ToArray();

            TrackSplinePath path = new TrackSplinePath(unwound.Length);

            for (int i = 0; i < unwound.Length; i++)
            {
                int value = unwound[unwound.Length - (i + 1)];
                path.sectors[i] = sectors[value];
                path.cost += sectors[value].length;
            }

            output.Add(path);
        }

        /// <summary>
        /// Pops the top sector, then advances the new top's counter. If that sector still has an
        /// untried forward, the forward is returned; otherwise the sector is marked -1 and popped
        /// too. Returns null once the stack is empty.
        /// </summary>
        private TrackSplineSector UnwindStack()
        {
            do
            {
                Pop();

                if (Finished)
                {
                    break;
                }

                TrackSplineSector current = sectors[open.Peek()];

                int counter = counters[current.index];

                int next = counter + 1;

                // Every sector below the top was pushed from a forwards array and expanded through
                // its own forwards, so forwards is non-null here.
                if (next < current.forwards.Length)
                {
                    counters[current.index] = next;
                    return current.forwards[next];
                }
                else
                {
                    counters[current.index] = -1;
                }
            } while (Walking);

            return null;
        }
    }
}
