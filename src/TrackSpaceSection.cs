/*
 * A track section covering the segments from start up to, but not including, end. It holds left
 * and right length and score totals and is linked into a circular list with its neighbours.
 * TrackSpace builds the sections, merges them in place with the reduction methods, and then runs
 * calibrateBounds and calibrateMeta.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TrackSpaceSection : MonoBehaviour {
  [ReadOnly] public Int32 id = -1;
  /// <summary>
  /// The sort key is the end segment's id.
  /// </summary>
  public Int32 sortingIndex { get { return end.id; } }
  [ReadOnly] public Int32 cornerId = -1;
  [ReadOnly] public TrackSpace.SectionType type;
  [ReadOnly] public Int32 noofSegments;

  [ReadOnly] public TrackSpaceSection prev;
  [ReadOnly] public TrackSpaceSection next;

  [ReadOnly] public TrackSpaceSegment start;
  [ReadOnly] public TrackSpaceSegment apex;
  [ReadOnly] public TrackSpaceSegment lapex;
  [ReadOnly] public TrackSpaceSegment end;

  [ReadOnly] public float lscore;
  [ReadOnly] public float llength;
  [ReadOnly] public float rscore;
  [ReadOnly] public float rlength;
  [ReadOnly] public Bounds bounds;
  /// <summary>
  /// Signed value: right score minus left score.
  /// </summary>
  public float deltaAbsScore { get { return rscore - lscore; } }

  public Int32 turnDirection {
    get {
      if (type == TrackSpace.SectionType.Corner) {
        // A corner returns -1 when the left score is higher and 1 otherwise, including ties. Every
        // straight returns 0, so adjacent straights count as similar.
        return lscore > rscore ? -1 : 1;
      } else {
        return 0;
      }
    }
  }

  public static bool isSimilar(TrackSpaceSection self, TrackSpaceSection other) {
    return self.turnDirection == other.turnDirection;
  }

  /// <summary>
  /// Absorbs following sections while they turn the same way, adding their totals, moving end and
  /// lapex forward and destroying them. Two right-turning corners in a row become one section.
  /// </summary>
  public void PerformSimilarReduction() {
    var nextSectionNext = next;
    while (isSimilar(this, next)) {
      var nextSection = nextSectionNext;
      llength += nextSection.llength;
      lscore += nextSection.lscore;
      rlength += nextSection.rlength;
      rscore += nextSection.rscore;
      lapex = nextSection.apex;
      end = nextSection.end;
      next = nextSection.next;
      next.prev = this;
      nextSectionNext = nextSection.next;
      DestroyImmediate(nextSection.gameObject);
    }
  }

  /// <summary>
  /// A straight whose mean side length is within the threshold takes over its shorter neighbour's
  /// span and type. For a threshold of 20, a straight of 15, prev 40 and next 30, it absorbs next
  /// and takes next's end.
  /// </summary>
  public void PerformStraightReduction(float distanceReductionThreshold) {
    if (type != TrackSpace.SectionType.Straight) return;

    var llen = rlength * 0.5f + llength * 0.5f;
    if (llen > distanceReductionThreshold) return;

    var prevlen = prev.rlength * 0.5f + prev.llength * 0.5f;
    var nextlen = next.rlength * 0.5f + next.llength * 0.5f;

    TrackSpaceSection deletableSection = null;
    if (prevlen > nextlen) {
      deletableSection = next;
      lapex = deletableSection.lapex;
      apex = deletableSection.apex;
      end = deletableSection.end;
      next = deletableSection.next;
      next.prev = this;
    } else {
      deletableSection = prev;
      lapex = deletableSection.lapex;
      apex = deletableSection.apex;
      start = deletableSection.start;
      prev = deletableSection.prev;
      prev.next = this;
    }

    type = deletableSection.type;
    llength += deletableSection.llength;
    lscore += deletableSection.lscore;
    rlength += deletableSection.rlength;
    rscore += deletableSection.rscore;
    DestroyImmediate(deletableSection.gameObject);
  }

  public void calibrateBounds() {
    // The bounds cover start and every segment up to before end, and the transform moves to their
    // centre.
    bounds = start.bounds;
    for (var node = start.next; node != end; node = node.next) {
      bounds.Encapsulate(node.bounds);
    }
    transform.position = bounds.center;
  }

  public void calibrateMeta() {
    noofSegments = 0;
    // Counts only the segments strictly between start and end: start id 10 and end id 15 give 4.
    for (var node = start.next; node != end; node = node.next) {
      noofSegments++;
    }
  }

  void OnDrawGizmos() {
    var node = start;
    do {
      Gizmos.color = Color.red;
      Gizmos.DrawSphere(node.transform.position, node.deltaAbsScoreAvg * 0.5f);
      node = node.next;
    } while (node != end);
  }

  void OnDrawGizmosSelected() {
    Gizmos.color = Color.white;
    Gizmos.DrawWireCube(bounds.center, bounds.size);

    var node = start;
    do {
      Gizmos.color = Color.yellow;
      Gizmos.DrawSphere(node.transform.position, node.deltaAbsScoreAvg);
      Gizmos.DrawRay(node.transform.position, node.transform.forward * 10f);
      node = node.next;
    } while (node != end);

    // After the loop, node is the end segment, which is drawn in green.
    Gizmos.color = Color.green;
    Gizmos.DrawSphere(node.transform.position, node.deltaAbsScoreAvg);
    Gizmos.DrawRay(node.transform.position, node.transform.forward * 10f);
  }

  void Awake() { }

  void OnEnable() { }

  void OnDestroy() { }

  public void Reset() { }
}
