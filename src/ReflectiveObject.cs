/*
 * Before each render, loads the nearest reflection probe data into this renderer's materials.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReflectiveObject : MonoBehaviour {

	public void OnWillRenderObject(){
        Reflections.ApplyShaderParameters(GetComponent<Renderer>());
    }
}
