/// <summary>
/// Invite states, going from no invite pending to joining.
/// </summary>
public enum RemoteInviteState {
    NoInvitePending,
    NewInvitePending,
    JoiningInvite
}
