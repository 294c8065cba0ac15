// A spinner reel's state.
public enum ReelState { IDLE, SPINNING, FINISHED }
