/*
 * Publishes two toon ramp textures as global shader textures once in Awake, so any shader reading
 * those property names can sample them.
 */
using UnityEngine;

[AddComponentMenu("DeferredToonShading")]
public class DeferredToonShading : MonoBehaviour
{
	public Texture2D toonRampTexture;
	public Texture2D toonRampSpecularTexture;

	public void Awake()
	{
		setupShaderProperties();
	}

	private void setupShaderProperties()
	{
        Shader.SetGlobalTexture("_DeferredToonRamp", toonRampTexture);
        Shader.SetGlobalTexture("_DeferredToonRampSpecular", toonRampSpecularTexture);
	}
}
