// Told when its tile or obstacle leaves the pool for the track and when it goes back.
public interface TileStateController
{
	void OnPoolRemoval();
	void OnPoolReturn();
}
