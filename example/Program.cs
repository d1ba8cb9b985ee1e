// The example host: plays the script hook's part for the mod on the stand-in world of
// stubs/ScriptHookVDotNet3. It creates Main as the hook does, then runs one typed command a
// line from standard input and prints every notification the mod shows. End of input or
// "quit" unloads the mod (Aborted) and exits.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

namespace Fachlagerrist.Example
{
    public static class Program
    {
        /// <summary>
        /// Component slots that PrintPlayer reads back, in this order, each as a drawable/texture
        /// pair.
        /// </summary>
        private static readonly int[] ClothingComponents = { 3, 4, 6, 8, 11 };
        /// <summary>
        /// Count of notifications already written, so that PrintNotifications writes each one only
        /// once.
        /// </summary>
        private static int _printed;

        public static void Main()
        {
            // The Script base constructor registers the new instance with Host, so nothing here
            // needs to keep it; the print that follows shows whatever the constructor notified.
            new global::Fachlagerrist.Main();
            PrintNotifications();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator splits on any whitespace, and RemoveEmptyEntries drops the
                // gaps, so "goto  1 2  3" still gives four words.
                string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines beginning with # are skipped, so a command script can
                // carry comments.
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                if (words[0] == "quit") break;
                // Only parse and missing-word errors are caught; for example, "goto 1 2" reads
                // w[3] and lands in the handler. Any other exception ends the program.
                try
                {
                    if (!Run(words)) Console.WriteLine("unknown command: " + line.Trim());
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("bad or missing argument: " + line.Trim());
                }
                PrintNotifications();
            }

            // End of input and "quit" both reach this point, and the last print shows what the mod
            // notified while unloading.
            Host.Abort();
            PrintNotifications();
        }

        /// <summary>
        /// Returns false only for an unknown command word or an unknown key name; a recognised
        /// command returns true even if it achieved nothing.
        /// </summary>
        private static bool Run(string[] w)
        {
            switch (w[0])
            {
                // Host.Wait runs whole ticks of Host.TickMs until the time has passed, so "wait
                // 120" runs ticks at 0, 50 and 100, which is 3 ticks (150 ms).
                case "wait":    Host.Wait(int.Parse(w[1], CultureInfo.InvariantCulture)); return true;
                case "press":   return Press(w[1]);
                case "goto":    Host.Goto(new Vector3(Number(w[1]), Number(w[2]), Number(w[3]))); return true;
                case "heading": Host.Turn(Number(w[1])); return true;
                case "enter":   if (!Host.Enter()) Console.WriteLine("no vehicle within reach"); return true;
                case "leave":   Host.Leave(); return true;
                case "forks":   Host.Forks(Number(w[1])); return true;
                case "bump":    Host.Bump(Number(w[1])); return true;
                case "blips":   PrintBlips(); return true;
                case "screen":  PrintScreen(); return true;
                case "player":  PrintPlayer(); return true;
                default:        return false;
            }
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same on every locale.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static bool Press(string name)
        {
            // Only key names count; a bare number would parse as any key code.
            if (int.TryParse(name, out _) || !Enum.TryParse(name, true, out Keys key)) return false;
            Host.Press(key);
            return true;
        }

        private static void PrintNotifications()
        {
            foreach (var text in Host.Notifications.Skip(_printed))
                Console.WriteLine("[notification] " + text);
            _printed = Host.Notifications.Count;
        }

        private static void PrintBlips()
        {
            foreach (var b in Host.Blips)
                Console.WriteLine($"[blip] {b.Name} | sprite {b.Sprite} | colour {b.Color} | at {b.Position}" +
                                  (b.ShowRoute ? " | route" : ""));
        }

        private static void PrintScreen()
        {
            Console.WriteLine("[help] " + (Host.HelpText ?? "-"));
            foreach (var t in Host.ScreenText)
                Console.WriteLine(FormattableString.Invariant($"[text {t.X:F3} {t.Y:F3}] {t.Text}"));
        }

        private static void PrintPlayer()
        {
            var ped     = Game.Player.Character;
            var vehicle = Host.PlayerVehicle;
            Console.WriteLine($"[player] at {ped.Position} | heading {ped.Heading:F0} | vehicle " +
                              (vehicle != null ? $"{vehicle.Model.Name} (speed {vehicle.Speed:F1})" : "none") +
                              $" | money ${Game.Player.Money}");
            // Each slot prints as "slot: drawable/texture"; a slot that was never set reads as
            // 0/0.
            Console.WriteLine("[clothing] " + string.Join(" | ", ClothingComponents.Select(c =>
                $"{c}: {Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, c)}/" +
                $"{Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, ped.Handle, c)}")));
        }
    }
}
