/*
 * Plays the music: the frontend track on the title, menus and lobby, and a race track picked at
 * random for each race when loading into it (TrackIntroScreen shows that pick as trackToPlay).
 * Tracks whose GUID the title data lists as disabled are never picked. A change of track fades the
 * playing one out at UISettings.musicFadeOutSpeed before the next starts. The volume is the user's
 * musicVolume (Options) times the level UISettings gives the current state: lower on loading
 * screens, the main menu and ducked screens (pause and alerts).
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicController : MonoBehaviour
{
    public static MusicController instance;

    public AudioSource audioSource;
    public MusicTrackSettings frontendTrack;
    public List<MusicTrackSettings> raceTracks = new List<MusicTrackSettings>();

    public MusicTrackSettings trackToPlay { get; private set; }

    private float _musicVolume = 1f;
    public float musicVolume
    {
        get { return _musicVolume; }
        set { _musicVolume = Mathf.Clamp01(value); }
    }

    private List<string> disabledTrackGUIDs = new List<string>();
    private MusicTrackSettings playingTrack;
    private float fadeVolume = 1f;

    void Awake()
    {
        instance = this;

        if (!audioSource)
        {
            audioSource = GetComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        audioSource.loop = true;
        audioSource.spatialBlend = 0;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void OnEnable()
    {
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
        OnGlobalStateChanged();
    }

    void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
    }

    /// <summary>
    /// The GUIDs of the tracks switched off by the title data; null or empty enables every track.
    /// </summary>
    public void setTitleDataDisabledTracks(IEnumerable<string> disabledTracks)
    {
        disabledTrackGUIDs.Clear();
        if (disabledTracks != null)
        {
            disabledTrackGUIDs.AddRange(disabledTracks);
        }

        // a race track that has just been switched off is swapped for another one
        if (trackToPlay != null && trackToPlay != frontendTrack && isTrackDisabled(trackToPlay))
        {
            trackToPlay = pickRaceTrack();
        }
    }

    void OnGlobalStateChanged()
    {
        GameState state = GlobalGameState.current;

        if (state == GameState.LoadingStartLoadingToBackend || state == GameState.LoadingToNextTournamentTrack)
        {
            // a new race, a new track
            trackToPlay = pickRaceTrack();
        }
        else if (GlobalGameState.IsBackendState(state))
        {
            if (trackToPlay == null || trackToPlay == frontendTrack)
            {
                trackToPlay = pickRaceTrack();
            }
        }
        else if (state != GameState.NotSet && state != GameState.AlertBackend &&
            (state < GameState.LoadingFinishedLoadingLevel || state > GameState.LoadingToBackendFinished))
        {
            // startup, frontend and unloading back to it (the steps every load goes through keep the
            // track its start picked)
            trackToPlay = frontendTrack;
        }
    }

    void Update()
    {
        if (playingTrack != trackToPlay)
        {
            // fade the old track out before the new one starts (a speed of 0 swaps at once)
            float fadeSpeed = TrailsSettings.ui ? TrailsSettings.ui.musicFadeOutSpeed : 0f;
            if (audioSource.isPlaying && fadeSpeed > 0f && fadeVolume > 0f)
            {
                fadeVolume = Mathf.MoveTowards(fadeVolume, 0f, Time.unscaledDeltaTime * fadeSpeed);
            }
            else
            {
                startTrack(trackToPlay);
            }
        }

        audioSource.volume = musicVolume * getStateVolume() * fadeVolume;
    }

    void startTrack(MusicTrackSettings track)
    {
        audioSource.Stop();
        playingTrack = track;
        fadeVolume = 1f;

        if (track != null && track.audioFile)
        {
            Debug.Log("Playing music: " + track.artist + " - " + track.trackName);
            audioSource.clip = track.audioFile;
            audioSource.Play();
        }
        else
        {
            audioSource.clip = null;
        }
    }

    float getStateVolume()
    {
        if (!TrailsSettings.ui) return 1f;

        GameState state = GlobalGameState.current;

        if (GlobalGameState.IsLoadingState(state))
        {
            return TrailsSettings.ui.musicVolumeForLoadingScreens;
        }
        if (state == GameState.RacingPaused || state == GameState.AlertFrontend || state == GameState.AlertBackend)
        {
            return TrailsSettings.ui.musicVolumeForDuckedScreens;
        }
        if (state == GameState.MainMenu)
        {
            return TrailsSettings.ui.musicVolumeForMainMenuScreen;
        }
        return 1f;
    }

    MusicTrackSettings pickRaceTrack()
    {
        List<MusicTrackSettings> candidates = new List<MusicTrackSettings>();
        for (int i = 0; i < raceTracks.Count; i++)
        {
            if (raceTracks[i] != null && !isTrackDisabled(raceTracks[i]))
            {
                candidates.Add(raceTracks[i]);
            }
        }

        // with every race track switched off the frontend track plays on
        if (candidates.Count == 0)
        {
            return frontendTrack;
        }

        return candidates[Random.Range(0, candidates.Count)];
    }

    bool isTrackDisabled(MusicTrackSettings track)
    {
        return disabledTrackGUIDs.Contains(track.GUID);
    }
}
