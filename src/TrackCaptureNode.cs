/*
 * A stationary paint brush that raycasts down from its transform to find a paintable track surface
 * and copies the hit into the brush fields. With updateContinuously set, it stays enabled,
 * registers with the track hex manager, raycasts again only after moving and rewrites the brush
 * every frame. Without it, Start disables the component. Disabling unregisters it. It counts as a
 * valid brush only while it has found track and is active and enabled.
 */
using UnityEngine;

[AddComponentMenu("TrackCaptureNode")]
public class TrackCaptureNode : TrackCaptureBrush
{
    [ReadOnly] public bool hasDetectedTrack;
    public LayerMask layerMask;

    [ReadOnly] public Vector3 nodePositionCache;
    [ReadOnly] public Vector2 nodeTexcoordCache;
    [ReadOnly] public MeshRenderer nodeSurfaceCache;
    public TrackCaptureType nodeType;
    public int nodeTeam;
    public float nodeRadius;
    public bool updateContinuously;
    private bool isRegistered;
    /// <summary>
    /// Starting at infinity keeps the first cacheNodeData call from returning early.
    /// </summary>
    private Vector3 positionLastFrame = Vector3.positiveInfinity;

    public override bool isValidBrush() { return hasDetectedTrack && isActiveAndEnabled; }

    // Start is called before the first frame update
    void Start()
    {
        // When updateContinuously is off, Update stops running until something re-enables the
        // component.
        enabled = updateContinuously;
    }

    private void OnDisable() {
        if(TrackContainer.instance) {
            TrackContainer.instance.hexManager.removeActivePainter(this);
        }
        isRegistered = false;
    }

    private void updateState() {
        radius = nodeRadius;
        team = nodeTeam;
        type = nodeType;
        dirty = false;
        texcoord = nodeTexcoordCache;
        prevPaintingPosition = nodePositionCache;
        currPaintingPosition = nodePositionCache;
        cachedSurfaceMesh = nodeSurfaceCache;
        bounds = new Bounds(currPaintingPosition, Vector3.one * radius);
    }

    /// <summary>
    /// Registers once per enabled period, since OnDisable clears isRegistered. If no TrackContainer
    /// exists yet, it retries on the next Update.
    /// </summary>
    private void checkForRegistration() {
        if(!isRegistered) {
            if(updateContinuously) {
                if(TrackContainer.instance) {
                    TrackContainer.instance.hexManager.addActivePainter(this);
                    isRegistered = true;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(updateContinuously) {
            checkForRegistration();
            cacheNodeData();
            updateState();
        }
        // A dirty flag is cleared here and enabled is reset to updateContinuously, which switches
        // a non-continuous node off again.
        if(dirty) {
            dirty = false;
            enabled = updateContinuously;
        }
        // Stored after cacheNodeData, so the next frame compares against this frame's position.
        positionLastFrame = transform.position;
    }

    public void cacheNodeData() {
        if(transform.position == positionLastFrame) {
            return;
        }
        // The caches are reset before the raycast, so a miss, a hit without a MeshRenderer or a
        // non-paintable surface leaves hasDetectedTrack false with zeroed data.
        hasDetectedTrack = false;
        nodePositionCache = Vector3.zero;
        nodeTexcoordCache = Vector2.zero;
        nodeSurfaceCache = null;
        Vector3 up = transform.up;
        Vector3 position = transform.position;
        // Casts up to 100 units along the transform's down axis, against layerMask only.
        if(Physics.Raycast(position,-up, out RaycastHit hit, 100, layerMask)) {
            if(hit.collider == null) {
                return;
            }
            MeshRenderer meshRenderer = hit.collider.GetComponentInChildren<MeshRenderer>();
            if(meshRenderer == null) {
                return;
            }
            if(TrackSurfaceHexSection.GetCachedColliderTrackSurfaceType(hit.collider) ==  TrackSurfaceType.Paintable) {
                hasDetectedTrack = true;
                nodeTexcoordCache = hit.textureCoord;
                nodePositionCache = hit.point;
                nodeSurfaceCache = meshRenderer;
            }
        }
    }
}
