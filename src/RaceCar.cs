/*
 * Finds and links the car's pieces: rigidbody, centre of mass, barrier collider, the
 * RaceCarBehaviour parts and the cosmetics model. Awake links them and moves a root car into the
 * loading flow's dynamic objects scene. configureProfileDependencies then reads the character
 * profile from the linked player controller, keeps the car profile and makes sure the cosmetics
 * match the character's race car GUID, reusing the model already under the car or instantiating
 * one from RaceCarPrefabs. The part properties search the children, inactive ones included, on
 * first access and keep the result.
 */
using UnityEngine;

/// <summary>
///     The root of a race car. Holds the car's behaviour parts and the player controller driving it, and registers
///     the car with the RaceCarService while it is enabled.
/// </summary>
[DisallowMultipleComponent]
[SelectionBase]
public class RaceCar : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Set from outside; configureProfileDependencies reads the character profile from its state
    /// and only warns when it is null.
    /// </summary>
    [ReadOnly]
    public TrailsPlayerController playerController;

    [Header("Physics")]
    public Rigidbody rigidbodyRef;
    /// <summary>
    /// When left empty, linkComponents uses a direct child named "CenterOfMass", or the car's own
    /// transform if there is none.
    /// </summary>
    public Transform centerOfMass;
    /// <summary>
    /// When left empty, linkComponents takes the first non-trigger collider GetComponentsInChildren
    /// returns, inactive children included.
    /// </summary>
    public Collider barrierCollider;

    // Mutated in place by the RaceCarService each fixed step, so this must stay a field
    [System.NonSerialized]
    public RaceCarCached cachedData;

    /// <summary>
    /// Backing fields for the part properties; each stays null until its property is first read.
    /// </summary>
    private RaceCarState _state;
    private RaceCarMovement _movement;
    private RaceCarBoosting _boosting;
    private RaceCarPainting _painting;
    private RaceCarStagger _stagger;
    private RaceCarProgress _progress;
    private RaceCarRespawn _respawn;
    private RaceCarDriver _driver;
    private RaceCarGroundPlane _ground;
    private RaceCarCollision _collision;
    private RaceCarPlayerInput _player;
    private RaceCarAI _ai;
    private RaceCarAIAvoidance _avoidance;
    private RaceCarNetworkSync _networkSync;
    private RaceCarDeadReckoning _networkReckoning;
    #endregion
    #region Properties
    /// <summary>
    /// Set only by configureProfileDependencies, so it is null before that call or when the
    /// controller has no character profile.
    /// </summary>
    public RaceCarProfile raceCarProfile { get; private set; }

    /// <summary>
    /// Set through setCosmetics, either by linkComponents finding a model under the car or by
    /// configureCosmetics.
    /// </summary>
    public RaceCarCosmetics raceCarCosmetics { get; private set; }

    // The parts are looked up on first use, as the car is used before it is first activated (LoadingController, RaceControllerNetworkSync)
    public RaceCarState state                       { get { return getPart(ref _state); } }
    public RaceCarMovement movement                 { get { return getPart(ref _movement); } }
    public RaceCarBoosting boosting                 { get { return getPart(ref _boosting); } }
    public RaceCarPainting painting                 { get { return getPart(ref _painting); } }
    public RaceCarStagger stagger                   { get { return getPart(ref _stagger); } }
    public RaceCarProgress progress                 { get { return getPart(ref _progress); } }
    public RaceCarRespawn respawn                   { get { return getPart(ref _respawn); } }
    public RaceCarDriver driver                     { get { return getPart(ref _driver); } }
    public RaceCarGroundPlane ground                { get { return getPart(ref _ground); } }
    public RaceCarCollision collision               { get { return getPart(ref _collision); } }
    public RaceCarPlayerInput player                { get { return getPart(ref _player); } }
    public RaceCarAI ai                             { get { return getPart(ref _ai); } }
    public RaceCarAIAvoidance avoidance             { get { return getPart(ref _avoidance); } }
    public RaceCarNetworkSync networkSync           { get { return getPart(ref _networkSync); } }
    public RaceCarDeadReckoning networkReckoning    { get { return getPart(ref _networkReckoning); } }
    #endregion
    #region Functions
    void Awake()
    {
        linkComponents();

        // Cars live in the loading flow's dynamic objects scene, which every new load unloads.
        if (transform.parent == null && LoadingController.dynamicObjectsScene.IsValid())
        {
            // SceneManager.MoveGameObjectToScene only moves root objects, hence the parent check.
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObject, LoadingController.dynamicObjectsScene);
        }
    }

    void OnEnable()
    {
        // With no service instance the car is not registered on this enable.
        if (RaceCarService.Instance != null)
        {
            RaceCarService.Instance.Register(this);
        }
    }

    void OnDisable()
    {
        if (RaceCarService.Instance != null)
        {
            RaceCarService.Instance.Unregister(this);
        }
    }

    /// <summary>
    ///     Called once the player controller is linked, before the car is first activated.
    ///     Picks up the car profile and the cosmetics of the controller's character.
    /// </summary>
    public void configureProfileDependencies()
    {
        // Linked again here because the car may still be inactive, in which case its Awake has not
        // run yet.
        linkComponents();

        // A missing controller and a missing profile both end in the same warning, leaving the
        // profile and cosmetics unchanged.
        CharacterProfile characterProfile = playerController != null ? playerController.state.characterProfile : null;
        if (characterProfile == null)
        {
            Debug.LogWarning("RaceCar " + gameObject.name + " has no character profile to configure from");
            return;
        }

        raceCarProfile = characterProfile.carProfile;
        configureCosmetics(characterProfile.raceCarGUID);
    }

    void configureCosmetics(string raceCarGUID)
    {
        RaceCarCosmetics existingCosmetics = GetComponentInChildren<RaceCarCosmetics>(true);
        // The model in place is kept when its GUID matches, or when there is no RaceCarPrefabs to
        // replace it, even with a different GUID.
        if (existingCosmetics != null && (existingCosmetics.raceCarGUID == raceCarGUID || RaceCarPrefabs.instance == null))
        {
            setCosmetics(existingCosmetics);
            return;
        }

        // Reached with no RaceCarPrefabs only when the car has no model at all, since an existing
        // one was kept above.
        if (RaceCarPrefabs.instance == null)
        {
            Debug.LogWarning("RaceCar " + gameObject.name + " has no cosmetics for " + raceCarGUID);
            return;
        }

        RaceCarCosmetics cosmeticsPrefab = RaceCarPrefabs.getRaceCarCosmeticsPrefabWithGUID(raceCarGUID);
        // With no prefab for this GUID the old model, if any, stays and raceCarCosmetics is left
        // as it was.
        if (cosmeticsPrefab == null)
        {
            return;
        }

        if (existingCosmetics != null)
        {
            // Destroy takes effect only at the end of the frame, so the model is deactivated to
            // hide it at once.
            existingCosmetics.gameObject.SetActive(false);
            Destroy(existingCosmetics.gameObject);
        }

        // Parented to the car root with a zero local pose, so the model sits exactly on the car.
        RaceCarCosmetics cosmetics = Instantiate(cosmeticsPrefab, transform);
        cosmetics.transform.localPosition = Vector3.zero;
        cosmetics.transform.localRotation = Quaternion.identity;
        setCosmetics(cosmetics);
    }

    void setCosmetics(RaceCarCosmetics cosmetics)
    {
        raceCarCosmetics = cosmetics;
        raceCarCosmetics.raceCar = this;
        // Run again after the back-reference is set, so the model's behaviours are linked even if
        // its own Awake already ran.
        raceCarCosmetics.linkComponents();
    }

    void linkComponents()
    {
        // Each reference is filled only when empty, so anything assigned in the inspector wins and
        // repeat calls change nothing.
        if (rigidbodyRef == null)
        {
            rigidbodyRef = GetComponent<Rigidbody>();
        }

        if (centerOfMass == null)
        {
            centerOfMass = transform.Find("CenterOfMass");
            if (centerOfMass == null)
            {
                centerOfMass = transform;
            }
        }

        if (barrierCollider == null)
        {
            Collider[] colliders = GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (!colliders[i].isTrigger)
                {
                    barrierCollider = colliders[i];
                    break;
                }
            }
        }

        // Runs on every call, so parts added under the car since the last call also get this car
        // as owner.
        RaceCarBehaviour[] behaviours = GetComponentsInChildren<RaceCarBehaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            behaviours[i].owner = this;
        }

        // Only fills an empty slot; configureCosmetics replaces the model through setCosmetics
        // directly.
        if (raceCarCosmetics == null)
        {
            RaceCarCosmetics cosmetics = GetComponentInChildren<RaceCarCosmetics>(true);
            if (cosmetics != null)
            {
                setCosmetics(cosmetics);
            }
        }
    }

    /// <summary>
    /// Caches the first match in the children, inactive ones included. A destroyed component
    /// compares equal to null, so it is searched for again; with no match the search repeats on
    /// every read.
    /// </summary>
    T getPart<T>(ref T part) where T : Component
    {
        if (part == null)
        {
            part = GetComponentInChildren<T>(true);
        }
        return part;
    }
    #endregion
}
