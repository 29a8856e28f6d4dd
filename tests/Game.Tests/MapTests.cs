using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MapTests {
    [Fact]
    public void Probe() {
        using (var game = new GameSession()) {
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
            SceneLoadingUtils.LoadIntoFirstScene(true);
            game.RunUntil(() => Application.loadedLevelName == "Area1");
            game.RunUntil(() => false, 5);
            game.Do("dump");
            File.WriteAllText("/tmp/map/probe.txt", game.Log);
        }
    }
}
