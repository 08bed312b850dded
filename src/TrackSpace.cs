/*
 * Divides a Curvy spline track into evenly spaced segments, then groups them into corner and
 * straight sections used to locate points on the track. generateSegments links the segments into a
 * circular list and runs whole-lap calibration passes in a fixed order. generateSections needs
 * those segments: it grows a corner around each apex, fills the gaps with straights, then merges,
 * sorts and renumbers them. findTrackPosition checks section bounds and then segment bounds,
 * starting from the previous result.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

/// <summary>
/// Holds the section and segment that contain a point. Once both are set, findTrackPosition uses
/// them as its starting guess.
/// </summary>
public struct TrackSpaceQuery {
  public TrackSpaceSection section;
  public TrackSpaceSegment segment;
  public bool isValid { get { return section != null && segment != null; } }
}

[ExecuteInEditMode]
public class TrackSpace : MonoBehaviour {
  /// <summary>
  /// Set in OnEnable and cleared in OnDisable; ExecuteInEditMode makes this happen in the editor as
  /// well.
  /// </summary>
  private static TrackSpace instance;

  public static TrackSpace Instance {
    get {
      return instance;
    }
  }

  void OnEnable() {
    instance = this;
  }

  void OnDisable() {
    instance = null;
  }

  public CurvySpline spline;

  public GameObject segmentContainer;
  public TrackSpaceSegment firstSegment;
  public TrackSpaceSegment lastSegment;

  public GameObject sectionContainer;
  public TrackSpaceSection firstSection;
  public TrackSpaceSection lastSection;

  [ReadOnly] public TrackSpaceSegment[] segments;
  [ReadOnly] public TrackSpaceSection[] sections;
  [ReadOnly] public TrackSpaceSection[] corners;

  [Range(cMinRange, cMaxRange)]
  public float distanceBetweenSegments;
  public const float cMinRange = 1f;
  public const float cMaxRange = 100;

  public LayerMask layermask;
  public float boundsHeight;

  public float apexThreshold;
  public int averagingDistance;
  public float distanceReductionThreshold;

  TrackSpaceSegment createSegment(CurvySpline spline, float dist, int counter) {
    // Segment names use four digits, so counter 7 gives "Segment0007". The distance is converted
    // to the spline's TF parameter to get position and orientation.
    var segmentObj = new GameObject("Segment" + counter.ToString("D4"));
    var tf = spline.DistanceToTF(dist);
    segmentObj.transform.SetPositionAndRotation(
        spline.Interpolate(tf), spline.GetOrientationFast(tf));
    segmentObj.transform.SetParent(segmentContainer.transform, true);
    var segment = segmentObj.AddComponent<TrackSpaceSegment>();
    segment.id = counter;

    return segment;
  }

  public void generateSegments() {
    if (segmentContainer != null) {
      // Both containers are destroyed because the sections reference the segments being rebuilt.
      DestroyImmediate(segmentContainer);
    }
    if (sectionContainer != null) {
      DestroyImmediate(sectionContainer);
    }
    if (spline != null) {
      segmentContainer = new GameObject("TrackSpaceSegments");
      segmentContainer.transform.SetParent(transform, false);

      Int32 counter = 0;
      var segmentList = new List<TrackSpaceSegment>();
      firstSegment = createSegment(spline, 0, counter++);
      segmentList.Add(firstSegment);
      var prev = firstSegment;

      // Segments are placed at 0, d, 2d and so on while below the spline length. For length 250
      // and d 100, they sit at 0, 100 and 200.
      var tempos = distanceBetweenSegments;
      while (tempos < spline.Length) {
        // The cap keeps segment counters within the four-digit names.
        if (counter >= 9999) { // safety nets are important
          throw new Exception();
        }
        var next = createSegment(spline, tempos, counter++);
        segmentList.Add(next);
        prev.next = next;
        next.prev = prev;
        prev = next;
        tempos += distanceBetweenSegments;
      }

      lastSegment = prev;
      // Linking the last segment back to the first closes the loop that every later pass walks.
      lastSegment.next = firstSegment;
      firstSegment.prev = lastSegment;

      segments = segmentList.ToArray();

      var node = firstSegment;
      // Each pass completes a full lap before the next one starts, so a later pass sees every
      // segment with the earlier results already in place.
      do {
        node.CalibrateBreadth(layermask);
        node = node.next;
      } while (node != firstSegment);

      node = firstSegment;
      do {
        node.calibrateBounds(boundsHeight);
        node = node.next;
      } while (node != firstSegment);

      node = firstSegment;
      do {
        node.CalibrateScoring();
        node = node.next;
      } while (node != firstSegment);

      // The averaging window spans averagingDistance segments on each side plus the centre one.
      // For 2, len is 5 and lenF is 0.2.
      var len = 1 + averagingDistance * 2;
      var lenF = 1f / len;
      node = firstSegment;
      do {
        node.calibrateAverages(averagingDistance, lenF);
        node = node.next;
      } while (node != firstSegment);

      node = firstSegment;
      do {
        node.calibrateApex(apexThreshold);
        node = node.next;
      } while (node != firstSegment);
    }
  }

  /// <summary>
  /// A corner grows both ways from its apex until it reaches a segment that is a local minimum of
  /// deltaAbsScoreAvg or has at most half the apex's value. For an apex value of 4, it stops at the
  /// first segment at or below 2.
  /// </summary>
  TrackSpaceSection createSection(TrackSpaceSegment apex, Int32 counter) {
    var sectionObj = new GameObject("Section");
    var section = sectionObj.AddComponent<TrackSpaceSection>();
    section.type = SectionType.Corner;
    section.id = counter;

    var apexScoreTolerance = apex.deltaAbsScoreAvg * 0.5f;
    section.start = section.end = section.apex = section.lapex = apex;

    while (section.start != null) {
      var itsApex = section.start.prev.deltaAbsScoreAvg > section.start.deltaAbsScoreAvg &&
                    section.start.next.deltaAbsScoreAvg > section.start.deltaAbsScoreAvg;
      if (itsApex || section.start.deltaAbsScoreAvg <= apexScoreTolerance) {
        break;
      }
      section.start = section.start.prev;
    }

    while (section.end != null) {
      if (section.end.prev.deltaAbsScoreAvg > section.end.deltaAbsScoreAvg &&
          section.end.next.deltaAbsScoreAvg > section.end.deltaAbsScoreAvg ||
          section.end.deltaAbsScoreAvg <= apexScoreTolerance) {
        break;
      }
      section.end = section.end.next;
    }

    // The totals include start but exclude end, which is shared with the next section as its
    // start.
    for (var node = section.start; node != section.end; node = node.next) {
      section.llength += node.llength;
      section.lscore += node.lscore;
      section.rlength += node.rlength;
      section.rscore += node.rscore;
    }

    return section;
  }

  TrackSpaceSection createSection(TrackSpaceSegment first, TrackSpaceSegment last, Int32 counter) {
    var sectionObj = new GameObject("Section");
    var section = sectionObj.AddComponent<TrackSpaceSection>();
    section.type = SectionType.Straight;
    section.id = counter;

    // A straight spans the gap between two corners, and its apex and lapex are simply its
    // endpoints.
    section.start = section.apex = first;
    section.end = section.lapex = last;

    for (var node = section.start; node != section.end; node = node.next) {
      section.llength += node.llength;
      section.lscore += node.lscore;
      section.rlength += node.rlength;
      section.rscore += node.rscore;
    }

    return section;
  }

  /// <summary>
  /// Searches from segment up to, but not including, last; a null last means one full lap. If
  /// segment equals last, nothing is searched.
  /// </summary>
  TrackSpaceSegment findApexLinear(TrackSpaceSegment segment, TrackSpaceSegment last) {
    if (segment == last) return null;
    if (segment.isApex) return segment;

    if (last == null) last = segment;
    for (var node = segment.next; node != last; node = node.next) {
      if (node.isApex) return node;
    }

    return null;
  }

  public void generateSections() {
    if (sectionContainer != null) {
      DestroyImmediate(sectionContainer);
    }
    if (segmentContainer != null) {
      sectionContainer = new GameObject("TrackSpaceSections");
      sectionContainer.transform.SetParent(transform, false);

      // The first segment in hierarchy order is both the search origin and the end of the lap.
      var segment = segmentContainer.GetComponentInChildren<TrackSpaceSegment>();

      Int32 counter = 0;
      var sectionList = new List<TrackSpaceSection>();
      var apex = findApexLinear(segment, null);
      if (apex == null) {
        throw new Exception("This track has no apex corners...");
      }
      firstSection = createSection(apex, counter++);

      sectionList.Add(firstSection);
      var prev = firstSection;
      do {
        // The cap keeps section ids within the two-digit name suffix.
        if (counter >= 99) {
          throw new Exception(); // safety nets are important
        }
        // Each search starts at the previous corner's end and stops at the origin, so the loop
        // ends once the lap is covered.
        var nApex = findApexLinear(prev.end, segment);
        if (nApex != null) {
          var next = createSection(nApex, counter++);
          prev.next = next;
          next.prev = prev;
          prev = next;
          sectionList.Add(next);
        }
        else {
          break;
        }
      } while (prev != firstSection);
      prev.next = firstSection;
      firstSection.prev = prev;

      prev = firstSection;
      // Wherever a corner's end differs from the next corner's start, a straight is inserted to
      // fill the gap.
      do {
        var next = prev.next;
        var prevEnd = next.start;
        var currStart = prev.end;
        if (currStart != prevEnd) {
          var genericSection = createSection(currStart, prevEnd, counter++);
          genericSection.prev = prev;
          prev.next = genericSection;
          next.prev = genericSection;
          genericSection.next = next;
          sectionList.Add(genericSection);
        }
        prev = next;
      } while (prev != firstSection);

      // Sorting by end segment id makes the sibling order under the container follow the track
      // order.
      sectionList.Sort((x, y) => { return x.sortingIndex - y.sortingIndex; });
      foreach (var section in sectionList) {
        section.transform.SetPositionAndRotation(section.apex.transform.position, section.apex.transform.rotation);
        section.transform.SetParent(sectionContainer.transform, true);
      }

      prev = firstSection;
      do {
        // The reductions merge neighbouring sections and destroy the absorbed ones, relinking the
        // ring as they go.
        prev.PerformSimilarReduction();
        prev = prev.next;

      } while (prev != firstSection);

      prev = firstSection;
      do {
        prev.PerformStraightReduction(distanceReductionThreshold);
        prev = prev.next;
      } while (prev != firstSection);

      prev = firstSection;
      do {
        prev.calibrateBounds();
        prev = prev.next;
      } while (prev != firstSection);

      prev = firstSection;
      do {
        prev.calibrateMeta();
        prev = prev.next;
      } while (prev != firstSection);

      counter = 0;
      Int32 cornerCounter = 0;
      sectionList.Clear();
      var cornerList = new List<TrackSpaceSection>();
      // The first section is read again from the container because the reductions destroyed
      // sections. Ids are then reassigned in ring order, so the third section gets the suffix
      // "02".
      firstSection = sectionContainer.GetComponentInChildren<TrackSpaceSection>();
      prev = firstSection;
      do {
        prev.gameObject.name += counter.ToString("D2");
        prev.id = counter++;

        sectionList.Add(prev);
        if (prev.type == SectionType.Corner) {
          prev.cornerId = cornerCounter++;
          cornerList.Add(prev);
        }
        prev = prev.next;
      } while (prev != firstSection);

      sections = sectionList.ToArray();
      corners = cornerList.ToArray();
      lastSection = firstSection.prev;
    }
  }

  public enum SectionType { Unknown = -1, Straight, Corner }

  /// <summary>
  /// Scans every section in the ring and, inside the first whose bounds contain the point, checks
  /// segments from start up to before end. Returns false if no segment matches.
  /// </summary>
  public Boolean findTrackPositionSlow(Vector3 point, ref TrackSpaceQuery trackposition) {
    var section = firstSection;
    do {
      if (section.bounds.Contains(point)) {
        trackposition.section = section;
        var segment = section.start;
        do {
          if (segment.bounds.Contains(point)) {
            trackposition.segment = segment;
            return true;
          }
          segment = segment.next;
        } while (segment != section.end);
      }
      section = section.next;
    } while (section != firstSection);

    return false;
  }

  public Boolean findTrackPosition(Vector3 point, ref TrackSpaceQuery trackposition) {
    // An unset query falls back to the full scan.
    if (!trackposition.isValid) { return findTrackPositionSlow(point, ref trackposition); }
    var section = trackposition.section;
    if (section.bounds.Contains(point)) {
      // The search resumes at the cached segment rather than the section start, which suits points
      // that moved forward.
      var segment = trackposition.segment;
      do {
        if (segment.bounds.Contains(point)) {
          trackposition.section = section;
          trackposition.segment = segment;
          return true;
        }
        segment = segment.next;
      } while (segment != section.end);
    }

    section = section.next;
    // The loop stops on returning to the cached section's successor, so each other section is
    // tried once.
    do {
      if (section.bounds.Contains(point)) {
        var segment = section.start;
        do {
          if (segment.bounds.Contains(point)) {
            trackposition.section = section;
            trackposition.segment = segment;
            return true;
          }
          segment = segment.next;
        } while (segment != section.end);
      }
      section = section.next;
    } while (section != trackposition.section.next);

    return false;
  }
}
