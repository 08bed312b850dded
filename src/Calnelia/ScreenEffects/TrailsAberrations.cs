/*
 * Holds the settings of a camera screen effect that also runs in edit mode and is listed under
 * Calnelia's component menu: vignette look, chromatic aberration with its own on switch, and a
 * distortion amount. Each group is a Serializable struct, so Unity shows it as one nested block in
 * the inspector.
 */
using System;
using UnityEngine;

namespace Calnelia.ScreenEffects {
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Calnelia/Screen Effects/Trails Aberrations")]
	public class TrailsAberrations : MonoBehaviour {

		[Serializable]
		public struct VignetteSettings {
			public Color color;
			public float intensity;
			public float smoothness;
			public float roundness;
			public float blur;
			public float desaturate;
		}

		[Serializable]
		public struct ChromaticAberrationSettings {
			public bool enabled;
			public float amount;
		}

		[Serializable]
		public struct DistortionSettings {
			public float amount;
		}

		public VignetteSettings vignette;
		public ChromaticAberrationSettings chromaticAberration;
		public DistortionSettings distortion;
	}
}
