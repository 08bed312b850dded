/*
 * Blits the camera image through a per-instance copy of flipMaterial. Its _isMirrored float is set
 * from the race state on enable and on every global state change.
 */
using UnityEngine;

namespace Calnelia.ScreenEffects {
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Calnelia/Screen Effects/Trails Aberrations")]
	public class CameraMirrorMode : MonoBehaviour {

		public Material flipMaterial;
		Material workingMaterial;

		/// <summary>
		/// SetFloat changes land on this copy, not on the shared flipMaterial asset.
		/// </summary>
		void Awake() {
			workingMaterial = new Material(flipMaterial);
		}

		/// <summary>
		/// Destroy is not allowed outside play mode, hence DestroyImmediate there.
		/// </summary>
		void OnDestroy() {
			if(workingMaterial) {
				if(Application.isPlaying) {
					Destroy(workingMaterial);
				} else {
					DestroyImmediate(workingMaterial);
				}
				workingMaterial = null;
			}
		}

		void OnEnable() {
			GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
			// Syncs the current mirror state at once instead of waiting for the next change.
			OnGlobalStateChanged();
		}

		void OnDisable() {
			GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
		}

		void OnGlobalStateChanged() {
			workingMaterial.SetFloat("_isMirrored",
				RaceController.instance.state.isMirrorModeEnabled ? 1.0f : 0.0f);
		}

		void OnRenderImage(RenderTexture source, RenderTexture destination) {
			if(workingMaterial) {
				Graphics.Blit(source, destination, workingMaterial);
			} else {
				Graphics.Blit(source, destination);
			}
		}
	}
}
