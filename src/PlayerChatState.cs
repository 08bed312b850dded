/// <summary>
/// Returned by IPlatformVoiceComms.GetPlayerChatState; NotInChat is the zero default.
/// </summary>
public enum PlayerChatState
{
    NotInChat = 0,
    Silent,
    Talking,
    DifferentChannel,
    Muted,
    Blocked
}
