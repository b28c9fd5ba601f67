/*
 * Keeps the list of game names seen by the /gd command, each with the preset it uses. AddGame
 * finds or creates the entry for a name, and the manager is saved inside Parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NhSMConfig
{
    /// <summary>
    /// One game entry: the name as passed on the command line and a preset ID. AddGame sets the ID
    /// to -1 for new entries.
    /// </summary>
    public class Game
    {
        public string Name;
        public int PresetID;
    }

    public class GamesManager
    {
        public List<Game> ListOfGame = new List<Game>();
        public Game ActiveGame = null;

        public Game AddGame(string gameName)
        {
            string currentExe = System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Case-insensitive substring test against this executable's file name. A name such as
            // "config" matches "NhSMConfig.exe" and returns null, and so does an empty name, since
            // every string contains the empty string.
            if (currentExe.ToLower().Contains(gameName.ToLower()))//skip sonicmapper, we do not need to detect it.
            {
                return null;
            }
            else
            {
                Game game = null;
                // The name match here is exact and case-sensitive. The loop does not stop at a
                // match, so if the list held duplicates the last one would be returned.
                foreach (Game ig in ListOfGame)
                {
                    if (ig.Name == gameName)
                    {
                        game = ig;
                    }
                }
                if (game == null)
                {
                    game = new Game();
                    game.Name = gameName;
                    game.PresetID = -1;
                    ListOfGame.Add(game);
                }
                return game;
            }
        }
    }
}
