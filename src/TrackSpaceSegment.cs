/*
 * Measures one track segment's edges with side raycasts and derives per-edge lengths, bend scores,
 * neighbour-averaged scores, apex flags, progress and bounds. Segments form a chain through prev
 * and next, and each calibration step reads values its neighbours computed in earlier steps. The
 * order is breadth, scoring, averages, apex, bounds.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackSpaceSegment : MonoBehaviour {

	[ReadOnly] public TrackSpaceSegment prev;
	[ReadOnly] public TrackSpaceSegment next;
	[ReadOnly] public float progress;

	[ReadOnly] public Vector3 left;
	[ReadOnly] public float llength;
	[ReadOnly] public float lscore;
	[ReadOnly] public float lscoreavg;

	[ReadOnly] public Vector3 right;
	[ReadOnly] public float rlength;
	[ReadOnly] public float rscore;
	[ReadOnly] public float rscoreavg;

	[ReadOnly] public Bounds bounds;

	[ReadOnly] public int id = -1;


	/// <summary>
	/// Casts from the segment's position along its local left and right axes; on a miss, that edge
	/// point keeps its previous value.
	/// </summary>
	public void CalibrateBreadth(LayerMask mask) {
		RaycastHit hit;
		if(Physics.Raycast(transform.position, - transform.right, out hit, float.MaxValue, mask.value)) {
			left = hit.point;
		}
		if(Physics.Raycast(transform.position, transform.right, out hit, float.MaxValue, mask.value)) {
			right = hit.point;
		}
	}

	/// <summary>
	/// Needs next's edge points already set, and prev already scored so its progress and lengths
	/// are current. For example, llength 2 and rlength 4 give lscore 16/4 = 4 and rscore 0.25, so
	/// the shorter edge scores higher.
	/// </summary>
	public void CalibrateScoring() {
		Vector3 distL = next.left - left;
		Vector3 distR = next.right - right;
		
		llength = distL.magnitude;
		float llensqr = llength * llength;
		rlength = distR.magnitude;
		float rlensqr = rlength * rlength;
		
		lscore = rlensqr / llensqr;
		rscore = llensqr / rlensqr;
		progress = prev.progress + prev.centerLength;
	}

	public float deltaScore {
		get {
			return rscore - lscore;
		}
	}

	public float deltaScoreAvg {
		get {
			return rscoreavg - lscoreavg;
		}
	}

	public float deltaAbsScore {
		get {
			return Mathf.Abs(rscore - lscore);
		}
	}

	public float deltaAbsScoreAvg {
		get {
			return Mathf.Abs(rscoreavg - lscoreavg);
		}
	}
	
	public bool isApex  { get; private set; }

	public bool isApexLeft { get { return isApex && (lscoreavg > rscoreavg); } }
	public bool isApexRight { get { return isApex && (rscoreavg > lscoreavg); } }

	public float centerLength {
		get {
			return (llength * 0.5f) + (rlength * 0.5f);
		}
	}

	/// <summary>
	/// Lane -1 gives llength, 0 the midpoint and 1 rlength; Mathf.Lerp clamps lanes beyond that to
	/// the ends.
	/// </summary>
	public float CalculateLength(int lane) {
		if(llength <= 0) throw new System.Exception();
		if(rlength <= 0) throw new System.Exception();
		return Mathf.Lerp(llength, rlength, (lane * 0.5f) + 0.5f);
	}

	/// <summary>
	/// Sums this segment and averagingDistance neighbours each way along the prev and next links,
	/// then scales the total. Distance 2 sums five segments, so passing 0.2 yields their mean.
	/// </summary>
	public void calibrateAverages(int averagingDistance, float averagingDenomOver1) {
		lscoreavg = lscore;
		rscoreavg = rscore;
		TrackSpaceSegment left = prev;
		TrackSpaceSegment right = next;
		for(int i = 0; i < averagingDistance;i++) {
			lscoreavg += left.lscore;
			rscoreavg += left.rscore;
			lscoreavg += right.lscore;
			rscoreavg += right.rscore;
			left = left.prev;
			right = right.next;
		}
		lscoreavg *= averagingDenomOver1;
		rscoreavg *= averagingDenomOver1;
	}

	/// <summary>
	/// Reads both neighbours' averages, so every segment must be averaged first. Below the
	/// threshold, isApex keeps its earlier value.
	/// </summary>
	public void calibrateApex(float deltaThreshold) {
		if(deltaAbsScoreAvg > deltaThreshold) {
			if(rscoreavg > lscoreavg) {
				isApex = prev.rscoreavg < rscoreavg && next.rscoreavg < rscoreavg;
			} else {
				isApex = prev.lscoreavg < lscoreavg && next.lscoreavg < lscoreavg;
			}
		}
	}

	/// <summary>
	/// Spans this segment's two edge points and next's, each also raised by boundsHeight along its
	/// own segment's up axis.
	/// </summary>
	public void calibrateBounds(float boundsHeight) {
		bounds = new Bounds(left, Vector3.zero);
		bounds.Encapsulate(left + transform.up * boundsHeight);
		bounds.Encapsulate(right);
		bounds.Encapsulate(right + transform.up * boundsHeight);
		bounds.Encapsulate(next.left);
		bounds.Encapsulate(next.left + next.transform.up * boundsHeight);
		bounds.Encapsulate(next.right);
		bounds.Encapsulate(next.right + next.transform.up * boundsHeight);
	}

#region UnityMethods
	void OnDrawGizmos() {
		Gizmos.color = isApexLeft ? Color.yellow : Color.green;
		// The sphere radius is the averaged score, so higher-scoring edges draw larger.
		Gizmos.DrawSphere(left, lscoreavg);
		Gizmos.DrawLine(transform.position, left);
		Gizmos.DrawLine(left, next.left);

		Gizmos.color = isApexRight ? Color.yellow : Color.blue;
		Gizmos.DrawSphere(right, rscoreavg);
		Gizmos.DrawLine(transform.position, right);
		Gizmos.DrawLine(right, next.right);
		
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(bounds.center, bounds.size);

		Gizmos.color = isApexLeft ? Color.yellow : Color.white;
		Gizmos.DrawSphere(left, lscoreavg);
		Gizmos.DrawLine(transform.position, left);
		Gizmos.DrawLine(left, next.left);

		Gizmos.color = isApexRight ? Color.yellow : Color.white;
		Gizmos.DrawSphere(right, rscoreavg);
		Gizmos.DrawLine(transform.position, right);
		Gizmos.DrawLine(right, next.right);
	}

	void Awake() {
	}

	void OnEnable() {
	}

	void OnDestroy() {
	}

	public void Reset() {

	}

#endregion
}
