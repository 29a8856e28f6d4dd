/*
 * Starts a new game session, steps it until the MainMenu level loads, and checks that the log
 * mentions a version path.
 */
using UnityEngine;
using Xunit;

public class BootTests {
    [Fact]
    public void NewPlayerBootsToTheMainMenu() {
        using (var game = new GameSession()) {
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
            Assert.Contains("/version/", game.Log);
        }
    }
}
