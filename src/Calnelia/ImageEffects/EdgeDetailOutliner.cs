/*
 * A camera component that also runs in edit mode, with no fields or methods.
 */
using UnityEngine;

namespace Calnelia.ImageEffects {
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class EdgeDetailOutliner : MonoBehaviour {
	}
}
