// Stand-in for the game's script runner, and the start: it loads a built script assembly, creates each
// Script subclass in it, runs one frame after each typed command and prints what the screen shows.
// Usage: mono Game.exe SCRIPT.dll, then one command a line (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public class Runner
    {
        readonly List<Script> scripts = new List<Script>();
        int notificationsShown;

        /// <summary>Starts a new game: an empty world with the player at the origin, on foot.</summary>
        public Runner(Assembly assembly)
        {
            World.Blips.Clear();
            World.Entities.Clear();
            World.Streets.Clear();
            UI.Notifications.Clear();
            Game.Player = new Player();
            foreach (var type in assembly.GetTypes())
                if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                    scripts.Add((Script)Activator.CreateInstance(type));
        }

        public static void Main(string[] args)
        {
            var runner = new Runner(Assembly.LoadFrom(args[0]));
            runner.Run(Console.In);
            runner.Unload();
        }

        /// <summary>Runs each command of the input; the on-screen keyboard reads its text from there too.</summary>
        public void Run(TextReader input)
        {
            Game.Input = input;
            string line;
            while ((line = input.ReadLine()) != null)
                Command(line.Trim());
        }

        void Command(string line)
        {
            string[] words = line.Split(' ');
            Ped player = Game.Player.Character;
            Keys key;
            if (words[0] == "goto" && words.Length > 4)
            {
                player.Position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                World.Streets.Add(new KeyValuePair<Vector3, string>(player.Position, string.Join(" ", words, 4, words.Length - 4)));
            }
            else if (words[0] == "heading" && words.Length == 2)
                player.Heading = Number(words[1]);
            else if (words[0] == "car" && words.Length == 2)
                player.CurrentVehicle = new Vehicle(words[1]) { Position = player.Position };
            else if (line == "walk")
                player.CurrentVehicle = null;
            else if (Enum.TryParse(line, out key))
            {
                foreach (var script in scripts) script.RaiseKey(key, true);
                Game.HeldKey = key;
                Frame();
                Game.HeldKey = Keys.None;
                foreach (var script in scripts) script.RaiseKey(key, false);
            }
            else
                Console.WriteLine("Unknown command: " + line);
            Frame();
            for (; notificationsShown < UI.Notifications.Count; notificationsShown++)
                Console.WriteLine("Notification: " + UI.Notifications[notificationsShown]);
            foreach (var text in UI.Screen) Console.WriteLine(text);
            foreach (var marker in World.Markers) Console.WriteLine("Marker: " + marker);
            PrintBlips();
        }

        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        void Frame()
        {
            UI.Screen.Clear();
            World.Markers.Clear();
            foreach (var script in scripts) script.RaiseTick();
        }

        static void PrintBlips()
        {
            foreach (var blip in World.Blips) Console.WriteLine("Blip: " + blip.Position);
        }

        /// <summary>Unloads the scripts, as the game does when it closes, and prints the blips left.</summary>
        public void Unload()
        {
            foreach (var script in scripts) script.Unload();
            Console.WriteLine("Unloaded; blips left: " + World.Blips.Count);
            PrintBlips();
        }
    }
}
