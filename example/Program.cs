// The start: does the game's part for the script and no more. In its output folder, which has a
// scripts folder, it creates ScamV.Main, then reads commands from standard input, one a line, and
// runs one frame after each (see README.md). quit, or the end of the input, aborts the script.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Chrono;
using GTA.Math;

namespace Example
{
    static class Program
    {
        static void Main()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Directory.CreateDirectory("scripts");
            new ScamV.Main();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    Run(words);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    Console.WriteLine("bad value: " + line);
                }
            }
            Host.Abort();
        }

        static void Run(string[] words)
        {
            int frames = 1;
            switch (words[0])
            {
                case "at": Game.Player.Character.Position = At(words, 1); break;
                case "press": Host.Press(words.Skip(1).Select(Parse<GTA.Control>).ToArray()); break;
                case "key": Host.KeyDown(Parse<Keys>(words[1])); break;
                case "money": Game.Player.Money = int.Parse(words[1]); break;
                case "wanted": Host.Wanted = int.Parse(words[1]); break;
                case "time": Host.SetClock(int.Parse(words[1]), words.Length > 2 ? int.Parse(words[2]) : GameClock.Day); break;
                case "car": Host.EnterCar(); break;
                case "walk": Host.LeaveCar(); break;
                case "horn": Host.Honk(); break;
                case "prop": Host.PlaceProp(words[1], At(words, 2)); break;
                case "call": Host.Call(string.Join(" ", words.Skip(1))); break;
                case "tick": frames = int.Parse(words[1]); break;
                case "look": break;
                default: Console.WriteLine("unknown command: " + words[0]); return;
            }
            for (int i = 0; i < frames; i++) Host.Frame();
            if (words[0] == "look") Look();
        }

        static T Parse<T>(string name)
        {
            if (!Enum.IsDefined(typeof(T), name)) throw new ArgumentException(name);
            return (T)Enum.Parse(typeof(T), name);
        }

        static Vector3 At(string[] words, int first)
        {
            float[] xyz = words.Skip(first).Take(3).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        /// <summary>
        /// The frame just run: where the player is, his money and wanted level, the clock, what was
        /// drawn, the help text, the blips on the map and the props within 10 m.
        /// </summary>
        static void Look()
        {
            Ped me = Game.Player.Character;
            Console.WriteLine($"at {me.Position}{(me.IsInVehicle() ? " in a car" : "")}, ${Game.Player.Money}, wanted {Host.Wanted}, {GameClock.Hour}:00 day {GameClock.Day}");
            foreach (string text in Host.Drawn) Console.WriteLine("  drawn: " + text);
            if (Host.HelpText != "") Console.WriteLine("  help: " + Host.HelpText);
            foreach (Blip blip in Host.All<Blip>().Where(b => b.Alpha > 0)) Console.WriteLine($"  blip: {blip.Name} at {blip.Position}");
            foreach (Prop prop in Host.All<Prop>().Where(p => p.Position.DistanceTo(me.Position) < 10f))
                Console.WriteLine($"  prop: {prop.Model.Name} at {prop.Position}{(prop.IsPositionFrozen ? ", frozen" : "")}");
        }
    }
}
