// The phases of one reel spin, in order.
public enum spinStateEnum { SPEEDUP, SLOWDOWN, IDLEING, LASTSPIN, BOUNCE }
