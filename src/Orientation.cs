// Compass directions in clockwise order, 90 degrees apart (OrientationExtensions counts on both).
public enum Orientation { NORTH, EAST, SOUTH, WEST }
