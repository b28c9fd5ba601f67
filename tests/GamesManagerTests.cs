/*
 * Exercises GamesManager.AddGame on fresh managers: names found inside this program's own file
 * name are refused, and a new name is stored once with no preset linked.
 */
using NhSMConfig;
using Xunit;

namespace NhTests
{
    public class GamesManagerTests
    {
        [Fact]
        public void AddGame_SkipsANameInsideThisProgramsFileName()
        {
            GamesManager manager = new GamesManager();
            // Both a lowercase fragment and the full executable name come back null.
            Assert.Null(manager.AddGame("smconfig"));
            Assert.Null(manager.AddGame("NhSMConfig.exe"));
            Assert.Empty(manager.ListOfGame);
        }

        [Fact]
        public void AddGame_AddsANewNameOnceUnlinked()
        {
            GamesManager manager = new GamesManager();
            Game game = manager.AddGame("Game.exe");
            Assert.Equal("Game.exe", game.Name);
            Assert.Equal(-1, game.PresetID);
            Assert.Same(game, manager.AddGame("Game.exe"));
            Assert.Single(manager.ListOfGame);
        }
    }
}
