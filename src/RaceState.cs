/// <summary>
/// PRE_START is first, so a new race starts in it.
/// </summary>
public enum RaceState
{
    PRE_START,
    COUNTDOWN,
    RACING,
    FINISHED
}
