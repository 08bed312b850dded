/// <summary>
/// Achievement identifiers; the last entry, NumOfAchievementTypes, equals the count of entries
/// listed before it.
/// </summary>
public enum TrailsAchievementType {
    Achieve10SecondLapOrFasterOnRoboRingway,
    Finish3LapsInARowInSecondPlace,
    FinishARaceIn1stPlace,
    Activate20PaintGatesInAnyGateChaseRace,
    FinishEveryLapInLastPlacePlayingAsBoo,
    WinOneLapRaceOnRoboRingwayAsVolta,
    TopPaintScoreAsRedTeamOnCityTrack,
    CompleteAllStoryModeChapters,
    CompleteAllCupChapters,
    UnlockAllTournamentTokens,
    UnlockAllGoldTournamentTokens,
    MaxBoostFor15SecondsAsEmpress,

    /// <summary>
    /// Its value is 12, the number of achievements listed above it.
    /// </summary>
    NumOfAchievementTypes
}
