// What a spinner prize is: NOTHING is the losing outcome (not listed among prizes); a free spin or a
// mount is not drawn twice in a row; the others are consumables and item trials.
public enum SpinPrizeCharacteristic { NOTHING, FREE_SPIN, MOUNT, CONSUMABLE, TRIAL }
