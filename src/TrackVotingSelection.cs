/// <summary>
/// A track vote: no vote, or the first or second track.
/// </summary>
public enum TrackVotingSelection {
    NoVote = 0,
    VoteTrack0 = 1,
    VoteTrack1 = 2
}
