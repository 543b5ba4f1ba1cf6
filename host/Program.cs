/*
 * Registers the scenes and the MainSystem prefab, boots into the title, then turns each input line
 * into key presses and engine frames. After every command it checks once whether MainSystem has
 * finished initializing, and if so logs where the player body stands and which save point is
 * recorded.
 */
using System;
using JalneNix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// Boots the game and runs frames with stdin as the keyboard: each line is `KEY [frames]` (a
    /// KeyCode name held for that many frames, default 1), `wait N` or `quit`. End of input quits.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Subscribed before Boot so that the load of the first scene is logged too. Register
            // must come before Boot, which loads "Title" by name.
            SceneManager.sceneLoaded += (scene, mode) => Debug.Log($"[Host] Scene \"{scene.name}\" loaded ({mode}).");
            GameScenes.Register();
            GameScenes.Boot();
            bool reported = false;
            string line;
            while (!Engine.Quitting && (line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                // A missing or non-numeric count gives 1, so "Space" holds one frame and "wait 30"
                // steps thirty; zero or a negative count steps no frames.
                int frames = words.Length > 1 && int.TryParse(words[1], out var n) ? n : 1;
                if (words[0] != "wait")
                {
                    if (!Enum.TryParse(words[0], true, out KeyCode key))
                    {
                        Console.Error.WriteLine($"Unknown key: {words[0]}");
                        continue;
                    }
                    StandInKeyboard.Press(key, frames);
                }
                // Stops early if the game quits partway through, so no frame runs after
                // Engine.Quitting.
                for (int i = 0; i < frames && !Engine.Quitting; i++) Engine.Step();
                // Checked only between commands, so the report comes after the command during
                // which initialization finished, and only once.
                if (!reported && MainSystem.Instance && MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
                {
                    reported = true;
                    var player = SubsystemManager.GetSystem<PlayerSystem>().Yokaze.transform.position;
                    Debug.Log($"[Host] Player at {player}, save point {SubsystemManager.GetSystem<SaveSystem>().GameContext.s_PlayerInfo.SavingPoint}.");
                }
            }
            if (Engine.Quitting) Debug.Log("[Host] The game quit.");
            Application.Quit();
        }
    }
}
