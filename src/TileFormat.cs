// What the tile pool is asked for: any tile, one by name, or one of a shape.
public enum TileFormat { any, specific, straight, turn, pit, trench }
