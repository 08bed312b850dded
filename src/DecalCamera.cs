/*
 * Draws screen-space decals into a camera's G-buffer. A command buffer is attached before lighting
 * on enable, rebuilt from DecalService's current lists before every cull, and detached on disable.
 * FillCommandBuffer first copies the normals G-buffer. It then draws the same cube mesh once per
 * registered projector, into albedo, normals, or both.
 */
using UnityEngine;
using UnityEngine.Rendering;



[ExecuteInEditMode]
public class DecalCamera : MonoBehaviour
{
    public CommandBuffer decalBuffer
    {
        get;
        private set;
    }

    public Mesh cube;
    public Camera decalCamera;

    private void OnEnable()
	{
		decalBuffer = new CommandBuffer();
		decalBuffer.name = "Screen Space Decals";

		decalCamera.AddCommandBuffer(CameraEvent.BeforeLighting, decalBuffer);
    }
	
	
	
	public void OnPreCull()
	{
		// Skips the rebuild until OnEnable has created the buffer, or while this component, its
		// object or the target camera is off.
		if (decalBuffer == null || !this.enabled || !decalCamera.enabled || !this.gameObject.activeInHierarchy)
		{
			return;
		}

        // Cleared first, because commands would otherwise pile up across frames.
        decalBuffer.Clear();
		FillCommandBuffer(decalBuffer, cube);
	}

    private void OnDisable()
    {
		decalCamera.RemoveCommandBuffer(CameraEvent.BeforeLighting, decalBuffer);
    }

    public static void FillCommandBuffer(CommandBuffer commandBuffer, Mesh cube)
    {
		DecalService registry = DecalService.Instance;

		int normalsCopyRT = Shader.PropertyToID("_NormalsCopy");
		// Width and height of -1 make the copy camera-sized. The texture is exposed to shaders as
		// _NormalsCopy, so decals can read normals while GBuffer2 is being written.
		commandBuffer.GetTemporaryRT(normalsCopyRT, -1, -1);
		commandBuffer.Blit(BuiltinRenderTextureType.GBuffer2, normalsCopyRT);

		commandBuffer.SetRenderTarget(BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.CameraTarget);

		for (int i = 0; i < registry.diffuse.Count; i++)
		{
			DecalProjector decal = registry.diffuse[i];
			commandBuffer.DrawMesh(cube, decal.transform.localToWorldMatrix, decal.material);
		}
		commandBuffer.SetRenderTarget(BuiltinRenderTextureType.GBuffer2, BuiltinRenderTextureType.CameraTarget);

		for (int i = 0; i < registry.normals.Count; i++)
		{
			DecalProjector decal = registry.normals[i];
			commandBuffer.DrawMesh(cube, decal.transform.localToWorldMatrix, decal.material);
		}

		RenderTargetIdentifier[] diffuseNormalsOutput = new RenderTargetIdentifier[] { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.GBuffer2 };
		commandBuffer.SetRenderTarget(diffuseNormalsOutput, BuiltinRenderTextureType.CameraTarget);

		for (int i = 0; i < registry.decals.Count; i++)
		{
			DecalProjector decal = registry.decals[i];
			commandBuffer.DrawMesh(cube, decal.transform.localToWorldMatrix, decal.material);
		}

		commandBuffer.ReleaseTemporaryRT(normalsCopyRT);
    }
}
