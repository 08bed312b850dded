/*
 * Before each camera renders the object, rotates it to match that camera's orientation, so it lies
 * parallel to the view plane.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraFacingBillboard : MonoBehaviour {

    void OnWillRenderObject() {
        transform.LookAt(transform.position + Camera.current.transform.rotation * Vector3.forward,
            Camera.current.transform.rotation * Vector3.up);
    }
}
