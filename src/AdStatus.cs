// Where an ad provider's request stands.
public enum AdStatus { Running, Success, Failed, Expired, Playing, Dismissed }
