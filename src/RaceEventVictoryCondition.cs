/// <summary>
/// Win conditions for a race event, with explicit values 0 to 20 so existing members keep their
/// numbers. Most score conditions come in pairs, one for reaching a target and one for staying
/// below it. For example, ScoreTheTargetPaintPoints is 7 and ScoreFewerThanTheTargetPaintPoints is
/// 11.
/// </summary>
public enum RaceEventVictoryCondition
{
    FinishInTargetRacePosition = 0,
    FinishAheadOfTargetRacer = 1,
    BeOnTheWinningTeam = 2,
    BeatTheTargetRaceTime = 3,
    FinishTargetNumOfLapsIn1stPosition = 4,
    ScoreTheTargetTotalBankedPoints = 5,
    ScoreTheTargetRacePoints = 6,
    ScoreTheTargetPaintPoints = 7,
    ScoreTheTargetBoostPoints = 8,
    ScoreFewerThanTheTargetTotalBankedPoints = 9,
    ScoreFewerThanTheTargetRacePoints = 10,
    ScoreFewerThanTheTargetPaintPoints = 11,
    ScoreFewerThanTheTargetBoostPoints = 12,
    ActivateTheTargetNumberOfPaintGates = 13,
    HitTheTargetNumOfOpponentsWithTrailAttack = 14,
    BankTheMostPoints = 15,
    BankTheMostPointsOnYourTeam = 16,
    PaintForTargetNumOfSeconds = 17,
    BoostContinuouslyForTargetNumOfSeconds = 18,
    ReachTargetBoostLevel = 19,
    BeatTheTargetLapTime = 20,
}
