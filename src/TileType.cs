// Kinds of tile; the names are the keys of the weights file. Exclude marks a name that is not a type.
public enum TileType
{
	Straight, Jump, Turn, FastTurn, ToRoof, ToYard, Exclude, CarRow, PitRow, StumbleSide, StumbleCenter,
	SlideAvoidDeath, JumpSlideAvoidDeath, JumpLeanAvoidDeath, TutorialTrigger
}
