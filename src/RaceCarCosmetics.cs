/*
 * Dresses a RaceCar with one model. Awake finds the car among the parents if none was set, links
 * every RaceCarCosmeticBehaviour and the audio manager under the model, fits a jet on each empty
 * mount and hides the electrify shell. RaceCar.setCosmetics may set the car and call
 * linkComponents again later.
 */
using UnityEngine;

/// <summary>
///     The look of one race car model, placed under the RaceCar it dresses. Links its cosmetic parts to itself
///     and fits the car's jets.
/// </summary>
[DisallowMultipleComponent]
public class RaceCarCosmetics : MonoBehaviour
{
    #region Fields
    [Tooltip("The GUID of the RaceCarProfile this model belongs to")]
    public string raceCarGUID;

    [Tooltip("The shell shown around the car while it is electrified by a stagger")]
    public Renderer electrifyShell;

    [Tooltip("Where the jets are fitted")]
    public Transform[] jetMounts;

    /// <summary>
    /// Set at run time, either by the RaceCar when it takes this model or by Awake from the
    /// parents.
    /// </summary>
    [System.NonSerialized]
    public RaceCar raceCar;
    #endregion
    #region Properties
    /// <summary>
    /// The first RaceCarAudioManager under the model, inactive ones included; null when there is
    /// none.
    /// </summary>
    public RaceCarAudioManager audioManager { get; private set; }
    #endregion
    #region Functions
    void Awake()
    {
        if (raceCar == null)
        {
            raceCar = GetComponentInParent<RaceCar>();
        }

        linkComponents();
        fitJets();

        if (electrifyShell != null)
        {
            electrifyShell.enabled = false;
        }
    }

    public void linkComponents()
    {
        // Safe to run more than once, as it only reassigns the same owner.
        RaceCarCosmeticBehaviour[] behaviours = GetComponentsInChildren<RaceCarCosmeticBehaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            behaviours[i].owner = this;
        }

        audioManager = GetComponentInChildren<RaceCarAudioManager>(true);
    }

    void fitJets()
    {
        // Without mounts or without a RaceCarPrefabs instance no jets are fitted.
        if (jetMounts == null || jetMounts.Length == 0 || RaceCarPrefabs.instance == null)
        {
            return;
        }

        // Remote cars get the cheaper jets
        bool highRes = raceCar == null || raceCar.playerController == null || raceCar.playerController.hasAuthority;
        // The high resolution jet is also chosen when no car or controller is linked yet.
        RaceCarJet jetPrefab = RaceCarPrefabs.getRaceCarJetPrefab(highRes);
        if (jetPrefab == null)
        {
            return;
        }

        for (int i = 0; i < jetMounts.Length; i++)
        {
            // Mounts that already hold a jet are skipped, so repeated fitting never doubles them.
            if (jetMounts[i] == null || jetMounts[i].GetComponentInChildren<RaceCarJet>(true) != null)
            {
                continue;
            }

            RaceCarJet jet = Instantiate(jetPrefab, jetMounts[i]);
            jet.transform.localPosition = Vector3.zero;
            jet.transform.localRotation = Quaternion.identity;
            jet.owner = this;
        }
    }
    #endregion
}
