/*
 * Voice chat with callbacks on asynchronous init and shutdown, per-player chat state and muting,
 * and a volume setting.
 */
using UnityEngine.Events;

public interface IPlatformVoiceComms
{
    bool SupportsVoiceComms { get; }

    void InitialiseAsync(UnityAction OnInitialisedComplete);
    void ShutDownAsync(UnityAction OnShutdownComplete);

    PlayerChatState GetPlayerChatState(TrailsPlayerController playerController);
    void ToggleMuteForPlayer(TrailsPlayerController playerController);

    void SetVolume(float volume);
}
