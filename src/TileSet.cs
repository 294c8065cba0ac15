// The set of tiles the track is built from.
public enum TileSet { StartingScene, Road, Yard, Roof }
