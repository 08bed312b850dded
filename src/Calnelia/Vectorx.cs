namespace Calnelia {

	using UnityEngine;

	public static class Vectorx {

		public static float distanceSq(Vector3 a, Vector3 b) {
			return (b - a).sqrMagnitude;
		}

		// Where p projects onto the line through a and b: 0 at a, 1 at b, beyond either end outside 0..1.
		public static float calculateSegmentTweenUnclamped(Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float lengthSq = ab.sqrMagnitude;
			if(lengthSq <= 0f) {
				return 0f;
			}
			return Vector3.Dot(p - a, ab) / lengthSq;
		}

		public static float calculateSegmentTween(Vector3 a, Vector3 b, Vector3 p) {
			return Mathf.Clamp01(calculateSegmentTweenUnclamped(a, b, p));
		}

		// The point on segment ab closest to p.
		public static Vector3 calculateSegmentPoint(Vector3 a, Vector3 b, Vector3 p) {
			return a + (b - a) * calculateSegmentTween(a, b, p);
		}

		// Where segment p0p1 crosses the plane; false when both ends lie on the same side.
		public static bool calculateSegmentPlanePoint(Vector3 p0, Vector3 p1, Plane plane, out Vector3 point) {
			float d0 = plane.GetDistanceToPoint(p0);
			float d1 = plane.GetDistanceToPoint(p1);
			if((d0 > 0f && d1 > 0f) || (d0 < 0f && d1 < 0f) || d0 == d1) {
				point = Vector3.zero;
				return false;
			}
			point = p0 + (p1 - p0) * (d0 / (d0 - d1));
			return true;
		}

		// The point on segment b0b1 closest to segment a0a1.
		public static void closestPointsOnTwoSegments(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out Vector3 closestOnB) {
			Vector3 da = a1 - a0;
			Vector3 db = b1 - b0;
			Vector3 r = a0 - b0;
			float aa = Vector3.Dot(da, da);
			float bb = Vector3.Dot(db, db);
			float rb = Vector3.Dot(db, r);
			float t;

			if(bb <= 0f) {
				t = 0f;
			} else if(aa <= 0f) {
				t = Mathf.Clamp01(rb / bb);
			} else {
				float ra = Vector3.Dot(da, r);
				float ab = Vector3.Dot(da, db);
				float denominator = aa * bb - ab * ab;
				float s = denominator != 0f ? Mathf.Clamp01((ab * rb - ra * bb) / denominator) : 0f;
				t = (ab * s + rb) / bb;
				if(t < 0f) {
					t = 0f;
				} else if(t > 1f) {
					t = 1f;
				}
			}
			closestOnB = b0 + db * t;
		}
	}
}
