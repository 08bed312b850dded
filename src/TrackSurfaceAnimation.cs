/*
 * Shows a randomly chosen advert on the track surface through a render texture during a set of
 * game states, and hides it otherwise. The handler for global state changes drives everything.
 * When play enters that set of states it spawns a fresh advert, mirrored if needed. It then turns
 * the camera, fader and advert on and points every cached track material at the render texture.
 * Leaving the set turns everything off and restores the normal texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TrackSurfaceAnimation : MonoBehaviour
{
    public Animator faderAnimator;
    public Camera uiCamera;
    public RenderTexture renderTexture;
    public Texture2D racificationTexture;
    public enum TrackSurfaceAnimationState
    {
        Startup,
        Loop,
        Shutdown
    }
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy only while it still refers to this object, so a
    /// newer instance is never wiped by an older one being destroyed.
    /// </summary>
    public static TrackSurfaceAnimation instance;
    /// <summary>
    /// Parameter hash passed to the fader animator's SetBool to show or hide the advert.
    /// </summary>
    [ReadOnly]
    public int isVisibleAnimHash;

    private Animator advertAnimator;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if(instance == this) {
            instance = null;
        }
    }

    void OnEnable()
    {
        GlobalGameState.OnStateChanged.AddListener(OnGlobalGameStateDidChange);
    }
        
    void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalGameStateDidChange);
    }

    #region UI

    /// <summary>
    /// These five states are the only ones that show the track surface advert.
    /// </summary>
    bool isActiveAtGameState(GameState gameState)
    {
        return gameState == GameState.RacingTrackIntro ||
               gameState == GameState.RacingTeamIntro ||
               gameState == GameState.RacingPreRaceIntro ||
               gameState == GameState.RacingCountdown ||
               gameState == GameState.TournamentPreRaceDialogue;
    }

    /// <summary>
    /// Switches the camera, fader and advert on or off and swaps the _Racification texture on every
    /// cached material of each registered section. Sections with no cached materials are skipped.
    /// Any exception is logged, so changes made before it stay in place.
    /// </summary>
    void setActive(bool isActive)
    {
        try {
            uiCamera.enabled = isActive;
            uiCamera.gameObject.SetActive(isActive);
            faderAnimator.gameObject.SetActive(isActive);
            if(advertAnimator) {
                advertAnimator.gameObject.SetActive(isActive);
            }
            if(TrackContainer.instance) {
                foreach(var section in TrackContainer.instance.hexManager.registeredSections) {
                    if(section.cachedMaterials == null) {
                        continue;
                    }
                    for(var i=0; i<section.cachedMaterials.Length; i++) {
                        var material = section.cachedMaterials[i];
                        if(isActive) {
                            material.SetTexture("_Racification", renderTexture);
                        } else {
                            material.SetTexture("_Racification", racificationTexture);
                        }
                    }
                }
            }
        } catch(Exception exception) {
            Debug.LogException(exception);
        }
    }
    
    void fetchNewAdvert()
    {
        if(advertAnimator != null) {
            Destroy(advertAnimator.gameObject);
        }
        // The integer max is exclusive, so three adverts give index 0, 1 or 2.
        var randomIndex = UnityEngine.Random.Range(0, TrailsSettings.trackSurface.trackSurfaceAdverts.Length);
        var advertPrefab = TrailsSettings.trackSurface.trackSurfaceAdverts[randomIndex];
        // The prefab is deactivated before cloning, so the clone starts inactive until it is
        // parented and scaled; the prefab's own active state is then restored.
        var wasActive = advertPrefab.gameObject.activeSelf;
        advertPrefab.gameObject.SetActive(false);
        advertAnimator = Instantiate(advertPrefab);
        advertPrefab.gameObject.SetActive(wasActive);
        advertAnimator.transform.SetParent(transform, false);
        advertAnimator.transform.SetSiblingIndex(0);
        var localScale = advertAnimator.transform.localScale;
        // A negative x scale flips the advert horizontally in mirror mode, while y and z keep
        // their values.
        localScale.x = RaceController.instance.state.isMirrorModeEnabled? -1f : 1f;
        advertAnimator.transform.localScale = localScale;
        advertAnimator.gameObject.SetActive(true);
    }
    
    #endregion

    #region Global Game State

    void OnGlobalGameStateDidChange()
    {
        var isActive = isActiveAtGameState(GlobalGameState.current);
        var wasActive = isActiveAtGameState(GlobalGameState.previous);
        if(!isActive) {
            setActive(false);
            return;
        }
        // A new advert is only fetched on entering the active states from outside, so moving from
        // track intro to team intro keeps the same one.
        if(!wasActive) {
            fetchNewAdvert();
        }
        setActive(true);
        // The surface stays active during pre-race intro and countdown, but the fader hides the
        // advert there.
        if(GlobalGameState.current == GameState.RacingTrackIntro ||
           GlobalGameState.current == GameState.RacingTeamIntro ||
           GlobalGameState.current == GameState.TournamentPreRaceDialogue
        ) {
            faderAnimator.SetBool(isVisibleAnimHash, true);
        } else {
            faderAnimator.SetBool(isVisibleAnimHash, false);
        }
    }
    
    #endregion
}
