/// <summary>
/// The four suits; the integer values are stored in shuffle strings ("face:value").
/// </summary>
public enum USFace {
	Heart,
	Spade,
	Diamond,
	Club
}
