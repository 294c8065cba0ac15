// A yard tile's place in a run of back yards (start, spacers, middle, end); exclude is not part of one.
public enum BackYardTileFormat { start, spacer1, spacer2, middle, end, exclude }
