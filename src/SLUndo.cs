/// <summary>
/// One move: the card (with the cards on it) and the container it came from.
/// </summary>
public class SLUndo {
	public USDynamicContainer from;
	public USAnimatableCard card;

	public SLUndo(USDynamicContainer from, USAnimatableCard card){
		this.from = from;
		this.card = card;
	}
}
