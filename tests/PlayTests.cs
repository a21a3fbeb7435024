/*
 * Checks the game's rules of play by driving a freshly dealt game through taps, drags, toggles and
 * button clicks, then reading piles, score, moves and the foundation count. Most tests first
 * replace the deal with a fixed table through Play.Table and set the score or foundation count by
 * hand, so that each number checked follows only from the moves made in the test. Several tests
 * keep one running game and check the table after each step.
 */
using UnityEngine;

/// <summary>Playing: draw, moves, taps, recycle, undo, auto-finish, win and restart.</summary>
public class PlayTests {
	static USManager Manager { get { return USManager.instance; } }

	[Fact]
	public void TappingTheStackDrawsItsTopCardFaceUp() {
		Game game = Play.Dealt();
		USAnimatableCard top = Game.Cards(Game.Pile("stack")).Last();
		game.Do("tap stack");
		// A fresh deal leaves 23 cards in the stack in one-card mode, so a single draw leaves 22.
		Assert.Equal(22, Game.Cards(Game.Pile("stack")).Count);
		Assert.Same(top, Game.Cards(Game.Pile("waste")).Last());
		Assert.False(top.card.faceDown);
		Assert.Equal(1, Manager.moves);
	}

	[Fact]
	public void QuickThreeCardDrawsMoveThreeCardsEachInTheOrderDrawn() {
		Game game = Play.Dealt();
		Play.Toggle(game, "three card toggle");
		// Switching to three-card draw redeals, so the test waits until the new deal is done and
		// three cards lie on the waste.
		Assert.True(game.Until(() => !Manager.dealing && Game.Cards(Game.Pile("waste")).Count == 3));
		game.Advance(0.5f);
		List<USAnimatableCard> stack = Game.Cards(Game.Pile("stack"));
		// The next nine cards to be drawn, top of the stack first; the waste should receive them
		// in this order above the three cards already dealt there.
		USAnimatableCard[] drawn = Enumerable.Range(1, 9).Select(i => stack[^i]).ToArray();
		for (int i = 0; i < 3; i++) game.Do("tap stack");
		game.Advance(0.5f);
		List<USAnimatableCard> waste = Game.Cards(Game.Pile("waste"));
		Assert.Equal(drawn, waste.Skip(3));
		Assert.All(drawn, c => Assert.False(c.card.faceDown));
		// Each waste card is parented to the one beneath it, so all twelve form a single chain.
		Assert.All(Enumerable.Range(1, 11), i => Assert.Same(waste[i - 1].transform, waste[i].transform.parent));
		// This list was read before the taps: 21 cards left in three-card mode minus the 9 drawn
		// leaves 12.
		Assert.Equal(12, stack.Count);
		Assert.Empty(Play.Errors());
	}

	[Fact]
	public void DraggedCardsMoveWithTheCardsOnThemAndScore() {
		Game game = Play.Dealt();
		Play.Toggle(game, "single tap toggle");
		// Flipping the single tap toggle here means the drags below are not mixed with tap
		// handling; the other piles are laid so that each drag below has exactly one legal target
		// or none.
		Play.Table(game, "stack: #QD", "waste: 7S", "pile1: #4C 8H", "pile2: 9C", "pile3: KH", "pile0: 2H", "hearts: AH");
		game.Do("drag waste 1 pile1");
		Assert.Equal("## 8H 7S", Play.Show("pile1"));
		Assert.Equal((5, 1), (Manager.score, Manager.moves));
		// Moving 8H with 7S on it turns up the face-down 4C, and that turn brings the score from 5
		// to 10.
		game.Do("drag pile1 2 pile2");
		Assert.Equal("9C 8H 7S", Play.Show("pile2"));
		Assert.Equal("4C", Play.Show("pile1"));
		Assert.Equal((10, 2), (Manager.score, Manager.moves));
		// 7S does not go on KH, so this drag changes nothing and counts no move.
		game.Do("drag pile2 1 pile3");
		Assert.Equal("9C 8H 7S", Play.Show("pile2"));
		// An ace-high card on its foundation scores 10, giving 20 after three moves.
		game.Do("drag pile0 1 hearts");
		Assert.Equal("AH 2H", Play.Show("hearts"));
		Assert.Equal((20, 3), (Manager.score, Manager.moves));
	}

	[Fact]
	public void ScoreNeverDropsBelowZeroWhenACardLeavesAFoundation() {
		Game game = Play.Dealt();
		Play.Toggle(game, "single tap toggle");
		Play.Table(game, "hearts: AH", "pile0: 2S");
		// The score and the foundation count are set by hand, so the result depends only on this
		// single move off the foundation.
		Manager.numCardsOnFoundation = 1;
		Manager.score = 10;
		game.Do("drag hearts 1 pile0");
		Assert.Equal("2S AH", Play.Show("pile0"));
		Assert.Equal((0, 0), (Manager.score, Manager.numCardsOnFoundation));
	}

	[Fact]
	public void ATapSendsTheCardWhereItFitsAndShakesItWhenNothingTakesIt() {
		Game game = Play.Dealt();
		Play.Table(game, "pile0: AH", "pile1: 5C", "pile2: 8D");
		// With the toggle at its start value one tap moves AH straight to its foundation; 5C has
		// no legal place, so it plays the Shake animation.
		game.Do("tap pile0");
		Assert.Equal("AH", Play.Show("hearts"));
		game.Do("tap pile1");
		Assert.Equal("Shake", Play.Card("5C").card.GetComponent<Animator>().state);

		// After the single tap toggle is flipped, the first tap leaves 7S where it is and only the
		// second tap moves it onto 8D.
		Play.Toggle(game, "single tap toggle");
		Play.Table(game, "pile0: 7S", "pile2: 8D");
		game.Do("tap pile0");
		Assert.Equal("7S", Play.Show("pile0"));
		game.Do("tap pile0");
		Assert.Equal("8D 7S", Play.Show("pile2"));
	}

	[Fact]
	public void TappingTheEmptyStackTurnsTheWasteBackInTheOrderItWasDrawn() {
		Game game = Play.Dealt();
		Play.Table(game, "waste: 3H 5C 9D");
		Manager.score = 150;
		game.Do("tap stack");
		// The waste comes back face down with 3H on top, so cards are drawn again in the order
		// they were first drawn.
		Assert.Equal("## ## ##", Play.Show("stack"));
		Assert.Equal(new[] { "9D", "5C", "3H" }.Select(Play.Card), Game.Cards(Game.Pile("stack")));
		// In one-card mode the recycle costs 100: 150 becomes 50. In three-card mode (below) the
		// score stays at 150.
		Assert.Equal((50, 1), (Manager.score, Manager.moves));
		game.Do("tap stack");
		Assert.Equal("3H", Play.Show("waste"));

		Play.Toggle(game, "three card toggle");
		Assert.True(game.Until(() => !Manager.dealing && Game.Cards(Game.Pile("waste")).Count == 3));
		Play.Table(game, "waste: 3H 5C 9D");
		Manager.score = 150;
		game.Do("tap stack");
		Assert.Equal((150, 1), (Manager.score, Manager.moves));
	}

	[Fact]
	public void UndoTakesTheLastMoveBackForTwentyPoints() {
		Game game = Play.Dealt();
		Play.Table(game, "stack: #QD", "waste: 7S", "pile1: 8H");
		Manager.score = 100;
		// Tapping 7S puts it on 8H for 5 points: 100 becomes 105. Undo then removes 20: 105
		// becomes 85.
		game.Do("tap waste");
		Assert.Equal("8H 7S", Play.Show("pile1"));
		Assert.Equal(105, Manager.score);
		game.Do("click undo button");
		game.Advance(0.3f);
		Assert.Equal("8H", Play.Show("pile1"));
		Assert.Equal("7S", Play.Show("waste"));
		Assert.Equal(85, Manager.score);

		Play.Table(game, "stack: #QD", "waste: AH");
		// A move to a foundation that is undone must also take back the foundation count.
		Manager.numCardsOnFoundation = 0;
		game.Do("tap waste");
		Assert.Equal((1, "AH"), (Manager.numCardsOnFoundation, Play.Show("hearts")));
		game.Do("click undo button");
		Assert.Equal((0, "AH"), (Manager.numCardsOnFoundation, Play.Show("waste")));
	}

	[Fact]
	public void WithTheTableauFaceUpAndNoStockTheCardsGoToTheFoundationsByThemselves() {
		Game game = Play.Dealt();
		// The foundations hold 12 + 12 + 12 + 11 = 47 cards, matching the count set below; the
		// stack stays empty because Table empties every pile.
		Play.Table(game, "hearts: " + Play.Run("Q", 'H'), "spades: " + Play.Run("Q", 'S'), "diamonds: " + Play.Run("Q", 'D'), "clubs: " + Play.Run("J", 'C'),
			"pile0: KH", "pile1: KS", "pile2: KD", "pile3: KC", "waste: QC");
		Manager.numCardsOnFoundation = 47;
		// QC going to clubs is the only move made by hand; the four kings must then follow on
		// their own, which brings the count to 52.
		game.Do("tap waste");
		game.Advance(2);
		Assert.Equal(52, Manager.numCardsOnFoundation);
		Assert.All(Enumerable.Range(0, 7), i => Assert.Empty(Game.Cards(Game.Pile("pile" + i))));
	}

	[Fact]
	public void TurningTheLastFaceDownCardByATapFinishesTheGameByItself() {
		Game game = Play.Dealt();
		// 13 + 13 + 12 + 12 = 50 cards on the foundations. Tapping KD makes 51 and turns up KC,
		// which must then go by itself to make 52.
		Play.Table(game, "hearts: " + Play.Run("K", 'H'), "spades: " + Play.Run("K", 'S'), "diamonds: " + Play.Run("Q", 'D'), "clubs: " + Play.Run("Q", 'C'), "pile6: #KC KD");
		Manager.numCardsOnFoundation = 50;
		// The tap runs on another thread with a 10-second limit, so a tap that starts the
		// auto-finish must return to its caller.
		Assert.True(Task.Run(() => game.Do("tap pile6")).Wait(TimeSpan.FromSeconds(10)), "the tap returns");
		game.Advance(1);
		Assert.Equal(52, Manager.numCardsOnFoundation);
		Assert.True(Manager.wonPanel.gameObject.activeSelf);
	}

	[Fact]
	public void The52ndCardOnAFoundationWinsSendsTheScoreAndCelebrates() {
		Game game = Play.Dealt();
		Play.Table(game, "hearts: " + Play.Run("K", 'H'), "spades: " + Play.Run("K", 'S'), "diamonds: " + Play.Run("K", 'D'), "clubs: " + Play.Run("Q", 'C'), "pile0: KC");
		// The count of 51 plus KC gives the 52nd card that wins.
		Manager.numCardsOnFoundation = 51;
		Manager.score = 500;
		game.Do("tap pile0");
		Assert.True(Manager.wonPanel.gameObject.activeSelf);
		Assert.True(game.Until(() => Play.Logged("Got player top scores")));
		// The user is fresh, so this win is the first game completed.
		Assert.Equal("1", USData.instance.GetValue("numGamesCompleted"));
		int finalScore = int.Parse(USData.instance.GetValue("lastWonFinalScore"));
		// The final score is at least the 500 set plus 10 for the last foundation card, and the
		// same number is stored as xp.
		Assert.True(finalScore >= 510);
		Assert.Equal(finalScore.ToString(), USData.instance.GetValue("xp"));
		game.Advance(3);
		// Three seconds into the celebration every card has been moved under the rotator.
		Assert.All(Manager.allCards, c => Assert.Contains(c.transform, Manager.rotator.transform.Cast<Transform>()));
	}

	[Fact]
	public void RestartDealsAtRandomUntilTheServerHasAWinningShuffleThenDealsItInOrder() {
		// A separate server stores no winning shuffles from other tests, so the first restarts
		// deal at random.
		string server = GameServer.Start("http://127.0.0.1:0").Urls.First();
		Game game = Play.Start(url: server);
		Assert.True(game.Until(() => Play.Logged("Got player initialdata")));
		game.Do("click guest button");
		game.Do("click theme 1");
		Assert.True(game.Until(() => !Manager.dealing));
		game.Do("click restart button");
		Assert.True(game.Until(() => Play.Logged("Winning shuffle result") && !Manager.dealing));
		// After the restart the random deal is complete: pile0 holds its single card.
		Assert.Single(Game.Cards(Game.Pile("pile0")));
		game.Do("click restart button");
		Assert.True(game.Until(() => Play.Log("Winning shuffle result").Length == 2 && Manager.dealt));
		game.Do("click restart button");
		Assert.True(game.Until(() => Play.Log("Winning shuffle result").Length == 3));
		game.Advance(2);
		List<USAnimatableCard> laid = USLayout.instance.allContainers.SelectMany(Game.Cards).ToList();
		// After three restarts all 52 cards lie on the table, each exactly once, and the score is
		// back to 0.
		Assert.Equal(new[] { 52, 52 }, new[] { laid.Count, laid.Distinct().Count() });
		Assert.Equal(0, Manager.score);
		Assert.Empty(Play.Errors());

		// The current order is reversed before it is sent, so a deal in the sent order differs
		// from the one on the table.
		string[] shuffle = Manager.allCards.Select(c => (int)c.card.face + ":" + (int)c.card.value).Reverse().ToArray();
		Play.SendScore(server, string.Join(",", shuffle));
		game.Do("click restart button");
		Assert.True(game.Until(() => Play.Logged("Shuffling winning shuffle") && !Manager.dealing));
		// The new deal follows the server's shuffle exactly: the first card goes to pile0 and the
		// last one to the waste.
		Assert.Equal(shuffle, Manager.allCards.Select(c => (int)c.card.face + ":" + (int)c.card.value));
		Assert.Same(Manager.allCards[0], Game.Cards(Game.Pile("pile0")).Single());
		Assert.Same(Manager.allCards[51], Game.Cards(Game.Pile("waste")).Single());
	}
}
