/// <summary>
/// Room types with fixed integer values; UNKNOWN is zero, so it is the default value of an unset
/// field.
/// </summary>
public enum PhotonRoomType
{
	UNKNOWN = 0,
	FREE_RIDE = 1,
	SPRINT_RACE = 2,
	LAP_RACE = 3,
	PURSUIT = 4,
	TIME_TRIAL = 5
}
