/// <summary>
/// PRE_START is first, so a new race starts in it. STARTING is the second of "GO!".
/// </summary>
public enum RaceState
{
    PRE_START,
    COUNTDOWN,
    STARTING,
    RACING,
    FINISHED
}
