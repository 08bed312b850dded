/*
 * Moves the audio listener and fades six exposed mixer volume parameters according to the global
 * game state. OnEnable reads the mixer's starting values and subscribes to state changes. Each
 * state change sets a target volume for every channel. LateUpdate then eases the current values
 * toward those targets and writes them back to the mixer. After that, unless a load is running, it
 * places the listener at the track intro camera, the single chase camera, or the world origin.
 */
using System.Collections;
using UnityEngine;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Audio;

public class AudioListenerHelper : MonoBehaviour
{
    public static AudioListenerHelper instance;
    public AudioMixer globalMixer;
    /// <summary>
    /// The three arrays are index-aligned with exposedAudioVolumes, so index 0 is always the
    /// environment channel and indices 1–5 are the race car channels.
    /// </summary>
    private float[] defaultAudioVolumes;
    private float[] currentAudioVolumes;
    private float[] targetAudioVolumes;
    private string[] exposedAudioVolumes = new string[]
    {
        "EnvironmentVolume",
        "RaceCarBoostersVolume",
        "RaceCarEngineVolume",
        "RaceCarCollisionsVolume",
        "RaceCarGameplayVolume",
        "RaceCarOthersVolume",
    };
    public bool isGameVolumeDucked { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void OnEnable()
    {
        defaultAudioVolumes = new float[exposedAudioVolumes.Length];
        for (int i = 0; i < defaultAudioVolumes.Length; i++)
        {
            // Reads the mixer's values at enable time so that fading starts from the current
            // levels rather than jumping.
            globalMixer.GetFloat(exposedAudioVolumes[i], out defaultAudioVolumes[i]);
        }

        currentAudioVolumes = new float[defaultAudioVolumes.Length];
        targetAudioVolumes = new float[defaultAudioVolumes.Length];

        for (int i = 0; i < defaultAudioVolumes.Length; i++)
        {
            currentAudioVolumes[i] = defaultAudioVolumes[i];
            targetAudioVolumes[i] = defaultAudioVolumes[i];
        }

        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
    }

    void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
    }

    void OnGlobalStateChanged()
    {
        // The environment channel is audible in every state except loading states.
        bool isMusicOn = !GlobalGameState.IsInAnyLoadingState;
        bool isRacingWithHumans = GlobalGameState.current == GameState.RacingPreRaceIntro ||
                                  GlobalGameState.current == GameState.RacingCountdown ||
                                  GlobalGameState.current == GameState.Racing;
        bool isRacingButHumansFinished = GlobalGameState.current == GameState.RacingHumanPlayersFinished;

        for (int i = 0; i < targetAudioVolumes.Length; i++)
        {
            // Once the human players have finished, every channel, the environment channel
            // included, goes to the post-race volume, and this check takes priority over the other
            // two.
            if (isRacingButHumansFinished)
            {
                targetAudioVolumes[i] = TrailsSettings.ui.postRaceGameplayAudioVolume;
            }
            else if (i == 0)
            {
                // 0 and -80 are mixer decibel levels, meaning full volume and effectively silent.
                targetAudioVolumes[i] = isMusicOn ? 0.0f : -80.0f;
            }
            else
            {
                targetAudioVolumes[i] = isRacingWithHumans ? 0.0f : -80.0f;
            }
        }
    }

    void LateUpdate()
    {
        handleChannelVolumes();

        // Volume fading keeps running during loads, but the listener is not moved then.
        if (LoadingController.isCurrentlyLoading) return;
        handleMovement();
    }

    void handleChannelVolumes()
    {
        if (!TrailsSettings.ui || !globalMixer) return;

        for (int i = 0; i < currentAudioVolumes.Length; i++)
        {
            // This is an exponential ease toward the target. For example, with a speed of 5 and an
            // unscaled delta of 0.02, each frame covers 10% of the remaining gap, so fades
            // continue even when time is paused.
            currentAudioVolumes[i] = Mathf.Lerp(
                currentAudioVolumes[i], 
                targetAudioVolumes[i], 
                Time.unscaledDeltaTime * TrailsSettings.ui.sfxVolumeDuckSpeed
            );

            globalMixer.SetFloat(exposedAudioVolumes[i], currentAudioVolumes[i]);
        }
    }

    void handleMovement()
    {
        // The intro camera takes priority over the chase camera whenever its object is active.
        if (TrackIntroCamera.instance != null && TrackIntroCamera.instance.gameObject.activeSelf)
        {
            followTrackIntroCamera();
        }
        else if (GlobalGameState.IsInAnyRacingState)
        {
            followChaseCameras();
        }
        else
        {
            // Outside intro and racing, the listener sits at the origin with no rotation.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }
    }

    void followTrackIntroCamera()
    {
        if (TrackIntroCamera.instance)
        {
            // Only the position is copied, so the listener keeps whatever rotation it last had.
            transform.position = TrackIntroCamera.instance.transform.position;
        }
    }

    void followChaseCameras()
    {
        if (ChaseCamera.chaseCameras == null) return;

        int chaseCamerasCount = ChaseCamera.chaseCameras.Count;
        if (chaseCamerasCount <= 0) return;
        if (chaseCamerasCount > 1) return; // multiplayer logic, expects single for now, skip otherwise

        transform.position = ChaseCamera.chaseCameras[0].chaseCameraWorld.worldCamera.transform.position;
        transform.rotation = ChaseCamera.chaseCameras[0].chaseCameraWorld.worldCamera.transform.rotation;
    }
}
