/// <summary>
/// Card ranks in order, consecutive, so that value + 1 is the next rank.
/// </summary>
public enum USValue {
	Ace,
	Two,
	Three,
	Four,
	Five,
	Six,
	Seven,
	Eight,
	Nine,
	Ten,
	Jack,
	Queen,
	King
}
