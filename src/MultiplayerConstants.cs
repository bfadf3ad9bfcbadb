/// <summary>
/// Custom property key strings named for a player's car and spawn.
/// </summary>
public class MultiplayerConstants
{
    public const string PROPERTY_CAR = "car";
    public const string PROPERTY_SPAWN = "spawn";
}
