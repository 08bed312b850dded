/*
 * Registers this projector with the shared DecalService while enabled and snapshots mode into
 * registeredMode. fullRegistration unregisters and registers again, refreshing that snapshot.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DecalProjector : MonoBehaviour
{
	public Mesh cube;
	public DecalMode mode = DecalMode.Diffuse;
	public DecalService registry { get; private set; }
	public DecalMode registeredMode { get; private set; }
	public Material material;

	public void OnEnable()
	{ 
		registry = DecalService.Instance;

		registeredMode = mode;

		registry.Register(this);
	}

	public void OnDisable()
	{
		if (registry != null) registry.Unregister(this);
		registry = null;
	}

	public void fullRegistration()
	{
		if (registry != null) registry.Unregister(this);

		registry = DecalService.Instance;

		registeredMode = mode;

		registry.Register(this);
	}
}
