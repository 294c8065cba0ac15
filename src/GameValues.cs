/*
 * Tuning values shared by the run. Chosen plainly where nothing in the code fixes them: the road
 * and yard floor at 0 and the roof floor at 4.9 (the runner's body stands 1.5 below the floor:
 * -1.5 on the road, 3.4 on roofs); one chaser step per fixed step (timeStepMultiplier 1); a ring
 * pickup gives 50 rings; bronze/silver/gold rings are worth 1/2/3; without settings rings may turn
 * silver after 500 m and gold after 1000 m (0 m with the third upgrade level); the pelican carries
 * 200 m (as PelicanManager's default overload) and shadow mode lasts 10 s; ads come after the game
 * over screen (as the settings' default "After"); no device is taken for hacked.
 */
public static class GameValues
{
	public enum GameOverAdsPlacement { After, Before, Never }

	public const float roadYardFloor = 0f;
	public const float roofFloor = 4.9f;
	public static float timeStepMultiplier = 1f;

	public const int BONUS_RING_COUNT = 50;
	public const int BRONZE_VALUE = 1;
	public const int SILVER_VALUE = 2;
	public const int GOLD_VALUE = 3;
	public const int INITIAL_DIST_TO_DOUBLE = 500;
	public const int INITIAL_DIST_TO_TRIPLE = 1000;
	public const int MIN_DIST_TO_DOUBLE = 0;

	public const float PELICAN_DISTANCE = 200f;
	public const float SHADOW_DURATION = 10f;

	public static bool isHackedDevice = false;
	public static GameOverAdsPlacement adsPlacement = GameOverAdsPlacement.After;
}
