/// <summary>
/// None is -1, so real panels count from 0 and numOfPanels equals 3.
/// </summary>
public enum CameraPanelType
{
    None = -1,
    Countdown,
    MidRace,
    WaitingForEndOfRace,

    numOfPanels
}
