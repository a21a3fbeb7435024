/// <summary>The card rules that every move rests on: USDynamicContainer.Accepts.</summary>
public class CardRulesTests {
	/// <summary>
	/// Asks the named pile directly about a card found by its code, so no move is made through the
	/// game's input.
	/// </summary>
	static bool Accepts(string pile, string card) { return Game.Pile(pile).Accepts(Play.Card(card)); }

	[Fact]
	public void TableauTakesAKingOnEmptyAndOneLowerInTheOtherColour() {
		Play.Dealt();
		Play.Lay("pile0");
		Assert.True(Accepts("pile0", "KS"));
		Assert.False(Accepts("pile0", "QS"));
		Play.Lay("pile1", "8H");
		Assert.True(Accepts("pile1", "7S"));
		Assert.False(Accepts("pile1", "7D"));
		Assert.False(Accepts("pile1", "6S"));
		// The same 8H written with a leading # no longer takes 7S, so that mark changes what a
		// card accepts on top of it.
		Play.Lay("pile2", "#8H");
		Assert.False(Accepts("pile2", "7S"));
	}

	[Fact]
	public void FoundationTakesAnAceOnEmptyThenTheNextOfItsSuitAlone() {
		Play.Dealt();
		Play.Lay("hearts");
		Play.Lay("pile0", "AH");
		Assert.True(Accepts("hearts", "AH"));
		Assert.False(Accepts("hearts", "2H"));
		Play.Lay("hearts", "AH");
		Play.Lay("pile0", "2D");
		Assert.False(Accepts("hearts", "2D"));
		// 2H laid together with KS is refused, while 2H laid alone is accepted. The answer
		// therefore depends on where the card lies, not on its rank and suit alone.
		Play.Lay("pile0", "2H", "KS");
		Assert.False(Accepts("hearts", "2H"));
		Play.Lay("pile0", "2H");
		Assert.True(Accepts("hearts", "2H"));
	}
}
