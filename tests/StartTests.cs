/*
 * Starts the game on Android, logs in as a guest and picks the free theme. It then checks the deal
 * and the game timer: the login window and loader show while the themes load, the deal lays the
 * table, and the timer counts up.
 */
using UnityEngine;

/// <summary>The start: login on Android, then the free theme deals the cards.</summary>
public class StartTests {
	[Fact]
	public void GuestLoginThenTheFreeThemeDealsTheCards() {
		Game game = Play.Start();
		// The login window appears once three themes have loaded, while the loader is still
		// showing.
		Assert.True(game.Until(() => USData.instance.uiLoginWindow.activeSelf && USData.instance.themes.Count == 3));
		Assert.True(USData.instance.uiLoader.activeSelf);
		game.Do("click guest button");
		game.Advance(0.1f);
		Assert.False(USData.instance.uiLoader.activeSelf);
		Assert.False(USData.instance.uiLoginWindow.activeSelf);

		game.Do("click theme 1");
		Assert.True(game.Until(() => !USManager.instance.dealing));
		Assert.Equal("00:00", USManager.instance.lblTimer.text);
		Assert.Equal(52, USManager.instance.allCards.Count);
		// Pile i starts with i face-down cards, and its top card is face up.
		for (int i = 0; i < 7; i++)
			Assert.Equal(string.Concat(Enumerable.Repeat("## ", i)), Play.Show("pile" + i).Substring(0, 3 * i));
		Assert.All(Enumerable.Range(0, 7), i => Assert.DoesNotContain("#", Play.Show("pile" + i).Split(' ').Last()));
		Assert.Equal(Enumerable.Range(1, 7), Enumerable.Range(0, 7).Select(i => Game.Cards(Game.Pile("pile" + i)).Count));
		Assert.DoesNotContain("#", Play.Show("waste"));
		Assert.Single(Game.Cards(Game.Pile("waste")));
		// 52 − 28 cards on the tableau − 1 on the waste leaves 23 face-down cards in the stack.
		Assert.Equal(Enumerable.Repeat("##", 23), Play.Show("stack").Split(' '));
		// 2.1 seconds of play shows 00:02, because the timer counts whole seconds.
		game.Advance(2.1f);
		Assert.Equal("00:02", USManager.instance.lblTimer.text);
		Assert.Empty(Play.Errors());
	}
}
