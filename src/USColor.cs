/// <summary>
/// The two card colours; Black is 0 and Red is 1.
/// </summary>
public enum USColor {
	Black,
	Red
}
