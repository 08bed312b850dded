/*
 * Float helpers for a Unity project: curve evaluation under a lock, a Gaussian falloff, tolerance
 * checks near zero and one, remapping between the 0..1 and -1..1 ranges, sign comparison, Euler
 * wrapping and int clamping.
 */
namespace Calnelia {

	using UnityEngine;

	public static class Mathx {
		public const float E = 2.71828183F;
		public const float smallishNumber = 0.0001f;

		public static float EvaluateSafe (this AnimationCurve curve, float t) {
			float eval;

			// Locking on the curve makes this evaluation wait for other code that locks the same
			// curve.
			lock (curve)
			{
				eval = curve.Evaluate(t);
			}
			return eval;
		}
        #region Clamping
		public static void NanCheck(float f) {
		}

		public static float Gauss(float val, float pow) {
			// Result is e^(-(val*pow)^2/2): a product of 0 gives 1, and a product of 1 gives about
			// 0.607.
			float e = -Mathf.Pow((val * pow), 2);
			return Mathf.Pow(E, e * 0.5f);
		}

		public static bool NearlyOne(float val, float tollerance = 0.0001f) {
			val -= 1;
			return val > -tollerance && val < tollerance;
		}

		public static bool NearlyZero(float val, float tollerance = 0.0001f) {
			return val > -tollerance && val < tollerance;
		}

		public static float Clamp11(float val) {
			return Mathf.Clamp(val, -1, 1);
		}

		public static float Transpose01to11(float val) {
			// For example, 0.75 maps to 0.5; inputs outside 0..1 clamp to -1 or 1.
			return Clamp11(val * 2 - 1);
		}

		public static float Transpose11to01(float val) {
			return Mathf.Clamp01((val + 1) * 0.5f);
		}

		public static bool SameSign(float first, float second) {
			return Mathf.Sign(first) == Mathf.Sign(second);
		}

		public static void ClampEuler(ref Vector3 angles) {
			// Each axis drops by 360 only once, so 270 becomes -90, but 600 becomes 240.
			if(angles.x > 180) {
				angles.x -= 360;
			}
			if(angles.y > 180) {
				angles.y -= 360;
			}
			if(angles.z > 180) {
				angles.z -= 360;
			}
		}

		public static int Clamp(int value, int min, int max) {
			if(value <= min) {
				return min;
			}
			if(value >= max) {
				return max;
			}
			return value;
		}
        #endregion
	}
}
