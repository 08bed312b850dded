/*
 * Gives the PostProcessingBehaviour a runtime copy of a source profile and, every frame, turns
 * each effect off when the current quality settings disallow it. The copy is rebuilt only when the
 * source asset changes, and the old copy is destroyed. Effect switches are read from the source
 * asset, so raising the quality later turns effects back on. In edit mode the asset itself is
 * assigned and no quality filtering is done.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

[RequireComponent(typeof(PostProcessingBehaviour))]
public class PostProcessingController : MonoBehaviour
{
    public PostProcessingProfile sourceProfileAsset;

    public PostProcessingProfile profile { get; private set; }

    public bool editMode = false;

    /// <summary>
    /// Tracks which source the current copy was made from, so the copy is rebuilt when the source
    /// changes.
    /// </summary>
    private PostProcessingProfile currentSourceProfile;
    private PostProcessingBehaviour postProcessor;

    private void Awake()
    {
        postProcessor = GetComponent<PostProcessingBehaviour>();
    }

    private void OnDestroy()
    {
        if (profile)
        {
            Object.Destroy(profile);
        }
    }

    void Update()
    {
        RefreshProfile();
    }

    void RefreshProfile()
    {
        if (editMode)
        {
            // Assigns the asset directly, so changes made while editing persist in the asset.
            postProcessor.profile = sourceProfileAsset;
            return;
        }

        if (currentSourceProfile != sourceProfileAsset)
        {
            currentSourceProfile = sourceProfileAsset;

            // Destroys the previous copy so each source swap does not leave one behind.
            if (profile)
            {
                Object.Destroy(profile);
            }

            if (currentSourceProfile)
            {
                profile = Object.Instantiate(currentSourceProfile);
                profile.name = "Temp copy of " + currentSourceProfile.name;
            }
            else
            {
                profile = null;
            }
        }

        postProcessor.profile = profile;

        if (profile == null)
        {
            return;
        }

        var quality = QualityManager.currentQuality;
        //Disable FX according to the current quality level
        profile.fog.enabled = sourceProfileAsset.fog.enabled && quality.fxFog;
        profile.antialiasing.enabled = sourceProfileAsset.antialiasing.enabled && quality.fxFXAA;
        profile.depthOfField.enabled = sourceProfileAsset.depthOfField.enabled && quality.fxDepthOfField;
        profile.bloom.enabled = sourceProfileAsset.bloom.enabled && quality.fxBloom;
        profile.vignette.enabled = sourceProfileAsset.vignette.enabled && quality.fxVignette;
        profile.motionBlur.enabled = sourceProfileAsset.motionBlur.enabled && quality.fxMotionBlur;
        profile.ambientOcclusion.enabled = sourceProfileAsset.ambientOcclusion.enabled && quality.fxAmbientOcclusion;
    }
}
