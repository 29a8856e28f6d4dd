using System;
using UnityEngine;
using Xunit;

public class GameSceneTests {
    [Fact]
    public void Scratch() {
        using (var game = new GameSession()) {
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
            var ld = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
            PlayerData.Instance.LevelLoaded("001");
            MapProgressController.Instance.CurrentLevelID = "001";
            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene("Game", new MenuToGameExchangeData(ld), true, () => { });
            game.RunUntil(() => false, 20f);
            game.Do("dump");
            System.IO.File.WriteAllText("/tmp/gamescratch/log.txt", game.Log);
        }
    }
}
