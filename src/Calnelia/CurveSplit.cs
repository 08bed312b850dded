using UnityEngine;

namespace Calnelia {
    public struct CurveSplit {
        public Vector3 point; // Position on curve closest to sample position
        public float distSq; // Squared distance to curve from sample position
        public float t; // Where on the curve (0-1)
    }
}
