/*
 * Follows the game state to start voice chat when an online race reaches the lobby and to stop it
 * when the race is left, using InitialiseAsync and ShutDownAsync. With SupportsVoiceComms false,
 * those calls return immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PlatformVoiceComms : MonoBehaviour, IPlatformVoiceComms
{
    #region Stubs of IPlatformVoiceComms

    public bool SupportsVoiceComms => false;

    public PlatformVoiceCommsState currentState = PlatformVoiceCommsState.Uninitialised;

    public void InitialiseAsync(UnityAction OnInitialisedComplete)
    {
        if (!SupportsVoiceComms) return;
    }

    public void ShutDownAsync(UnityAction OnShutdownComplete)
    {
        if (!SupportsVoiceComms) return;
    }

    public PlayerChatState GetPlayerChatState(TrailsPlayerController playerController)
    {
        return PlayerChatState.NotInChat;
    }

    public void ToggleMuteForPlayer(TrailsPlayerController playerController)
    {
        if (!SupportsVoiceComms) return;
    }

    public void SetVolume(float volume)
    {
        if (!SupportsVoiceComms) return;
    }
    #endregion

    #region Other Functions

    public virtual IEnumerator Start()
    {
        // Reads the flag through PlatformService.voiceComms, so the service instance must be set
        // before this coroutine starts.
        if (!PlatformService.voiceComms.SupportsVoiceComms) yield break;

        // Polls once per frame until PlatformService has an instance.
        while (!PlatformService.isInitialized) //wait until we are ready
        {
            yield return null;
        }

        this.InitialiseAsync(() => { Debug.LogWarning(PlatformService.instance.GUID + " voice comms initialised"); });
    }

    public virtual void OnEnable()
    {
        // Paired with OnDisable, so state changes are handled only while this component is
        // enabled.
        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateChanged);
    }

    public virtual void OnDisable()
    {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateChanged);
    }

    private void OnGlobalStateChanged()
    {
        // Alert screens are ignored, so showing one neither starts nor stops voice chat.
        if (GlobalGameState.current == GameState.AlertFrontend || GlobalGameState.current == GameState.AlertBackend)
        {
            return;
        }

        if (GlobalGameState.gameTypeSelection != GameTypeSelection.OnlineRace)
        {
            return;
        }
        // Relies on GameState ordering: any state declared at or after
        // LobbyWaitingForMinimumPlayers counts as lobby or in-game.
        bool isOnlineLobbyOrInGame = (int)GlobalGameState.current >= (int)GameState.LobbyWaitingForMinimumPlayers;
        // Initialising counts as well, so another state change during start-up does not begin
        // initialisation again.
        bool isInitialised = (currentState == PlatformVoiceCommsState.Initialised || currentState == PlatformVoiceCommsState.Initialising);
        // Example: in an online race, entering LobbyWaitingForMinimumPlayers while Uninitialised
        // initialises. Dropping below that state while Initialised shuts down.
        if (isOnlineLobbyOrInGame && !isInitialised)
        {
            InitialiseAsync(() => { Debug.LogWarning(PlatformService.instance.GUID + " voice comms initialised"); });
        }
        else if (!isOnlineLobbyOrInGame && isInitialised)
        {
            ShutDownAsync(() => { Debug.LogWarning(PlatformService.instance.GUID + " voice comms shut down"); });
        }
    }
    #endregion
}
