// A turn or lane relative to the way in, in clockwise quarter turns: casts to and from Orientation.
public enum TurnOrLaneOrientation { FRONT_OR_CENTER = 0, FORWARD = 0, RIGHT = 1, BACK_OR_NONE = 2, LEFT = 3 }
