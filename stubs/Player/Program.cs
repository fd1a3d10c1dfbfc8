// Stand-in for the Unity player: it does the engine's part and no more. It boots the game, then
// reads "SECONDS [KEY ...]" lines, holds those keys for that many seconds of frames, releases
// them, and prints what the game's GUI drew on the last frame.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Engine.Boot(typeof(Voidforged.RunManager).Assembly);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds;
            if (parts.Length == 0 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                Console.WriteLine("expected: SECONDS [KEY ...]");
                continue;
            }
            KeyCode key;
            var bad = parts.Skip(1).FirstOrDefault(k => !Enum.TryParse(k, true, out key));
            if (bad != null)
            {
                Console.WriteLine("unknown key " + bad + "; keys: " + string.Join(" ", Enum.GetNames(typeof(KeyCode)).Skip(1)));
                continue;
            }
            Engine.Run(seconds, parts.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
            foreach (var drawn in Engine.Screen) Console.WriteLine(drawn);
        }
    }
}
