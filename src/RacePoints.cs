/// <summary>
/// Kinds of race point awards. The lap-finish and race-finish entries run in place order from 1st
/// to 6th, and NumOfPointsTypes, the last entry, equals the 22 kinds listed before it.
/// </summary>
public enum RacePointsType {
    // Keep this order
    LapFinishedIn1st,
    LapFinishedIn2nd,
    LapFinishedIn3rd,
    LapFinishedIn4th,
    LapFinishedIn5th,
    LapFinishedIn6th,
    RaceFinishedIn1st,
    RaceFinishedIn2nd,
    RaceFinishedIn3rd,
    RaceFinishedIn4th,
    RaceFinishedIn5th,
    RaceFinishedIn6th,
    FastestLap,
    Airtime,
    Drifting,
    Paint,
    PaintOver,
    ActivatedPaintGate,
    HitEnemyRaceCarWithTrailAttack,
    BoostLevel1,
    BoostLevel2,
    BoostLevel3,

    // Include points above
    NumOfPointsTypes
}

/// <summary>
/// Three category values, with Race as zero.
/// </summary>
public enum RacePointsTypeCategory {
    Race,
    Paint,
    Boost
}
