/*
 * Lists the scenes by name, from INIT to PRELOADER, with implicit values counting up from zero.
 */
namespace RALNEDEX
{
	public enum OGScene
	{
		INIT,
		MAIN_MENU,
		GARAGE,
		GAME,
		GAME_DARK,
		MULTIPLAYER,
		MULTIPLAYER_GAME,
		PRELOADER
	}
}
