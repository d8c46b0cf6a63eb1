// Indexes of Options.toggleOptions
public enum Option
{
	PAUSE_ON_SPOT = 0,
	PAUSE_ON_DEATH = 1,
	BATTLE_TEXT = 2,
	SHOW_FPS = 3,
	RUN_IN_BG = 4,
	DAYTIME_LAMPS = 5,
	/// <summary>
	/// Values are explicit indexes, so 6 and 10 are not part of this enum.
	/// </summary>
	SHADOWS_ON = 7,
	SHADOWS_SOFT = 8,
	SSAO_ON = 9,
	SHOW_DEPTH = 11,
	VSYNC = 12
}
