using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Fachlagerrist.Config;
using Fachlagerrist.Managers;
using Xunit;

// The stand-in world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fachlagerrist.Tests
{
    /// <summary>
    /// Each test starts from a fresh stand-in world and an empty save folder and leaves neither
    /// behind. Helpers drive Main the way the example host does.
    /// </summary>
    public abstract class TestWorld : IDisposable
    {
        protected static readonly string SaveDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GalnomexScripts", "Fachlagerrist", "Data");

        protected TestWorld() => Clean();

        public void Dispose() => Clean();

        private static void Clean()
        {
            // tests.runsettings points $HOME at a throwaway folder; a real save folder is never wiped.
            if (!SaveDir.StartsWith(Path.GetTempPath()))
                throw new InvalidOperationException("Run the tests with dotnet test, which sets HOME under " + Path.GetTempPath());
            if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
            Host.Reset();
        }

        // ------ MAIN ------

        /// <summary>Creates Main as the hook does and runs its first tick.</summary>
        protected static Main StartMain(bool licensed = false)
        {
            if (licensed)
            {
                var data = new DataManager();
                data.Save.Stats.HasForkLiftLicense = true;
                data.SaveAll();
            }
            var main = new Main();
            Host.Tick();
            return main;
        }

        protected static T Field<T>(object owner, string name)
            => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>Replaces a manager's random source with draws that follow the samples.</summary>
        protected static void SetRandom(object owner, params double[] samples)
            => owner.GetType().GetField("_rng", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(owner, new ScriptedRandom(samples));

        /// <summary>At the timeclock, E opens the menu and its first item clocks in.</summary>
        protected static void ClockIn()
        {
            Host.Goto(WarehouseConfig.TimeclockPosition);
            Host.Press(Keys.E);
            Host.Press(Keys.Return);
        }

        /// <summary>Moves down to the item at the index of a menu that has just opened and selects it.</summary>
        protected static void Choose(int index)
        {
            for (int i = 0; i < index; i++) Host.Press(Keys.Down);
            Host.Press(Keys.Return);
        }

        /// <summary>Opens the main menu (F6) and the submenu at the index.</summary>
        protected static void OpenSubMenu(int index)
        {
            Host.Press(Keys.F6);
            Choose(index);
        }

        protected static void Inspect(Vector3 box)
        {
            Host.Leave();
            Host.Goto(box);
            Host.Press(Keys.E);
            Host.Press(Keys.J);
        }

        protected static void EnterForklift(Main main)
        {
            Host.Goto(Field<ForkLiftManager>(main, "_forklift").ForkLift.Position);
            Host.Enter();
            Host.Wait(100);
        }

        /// <summary>Heading 0 faces +Y, so the fork tip 2.2 m ahead stands on the box.</summary>
        protected static void DriveToBox(Vector3 box)
        {
            Host.Turn(0f);
            Host.Goto(new Vector3(box.X, box.Y - 2.2f, box.Z));
            Host.Tick();
        }

        // ------ WHAT THE MOD SHOWS ------

        protected static bool Notified(string text) => Host.Notifications.Any(n => n.Contains(text));

        protected static int NotifiedCount(string text) => Host.Notifications.Count(n => n.Contains(text));

        protected static bool OnScreen(string text) => Host.ScreenText.Any(t => t.Text.Contains(text));

        protected static Blip BlipNamed(string name) => Host.Blips.FirstOrDefault(b => b.Name == name);

        protected static Vector3[] BoxPositions()
            => Host.Blips.Where(b => b.Name == "Kiste").Select(b => b.Position).ToArray();

        // ------ MANAGERS ------

        /// <summary>The managers built and joined as Main builds them.</summary>
        protected sealed class Managers
        {
            public readonly DataManager      Data      = new DataManager();
            public readonly PropSpawnManager Props     = new PropSpawnManager();
            public readonly NPCManager       Npc       = new NPCManager();
            public readonly WarehouseManager Warehouse;
            public readonly ForkLiftManager  ForkLift;
            public readonly EconomyManager   Economy;
            public readonly JobManager       Job;
            public readonly EventManager     Events;

            public Managers()
            {
                Warehouse = new WarehouseManager(Data);
                ForkLift  = new ForkLiftManager(Data);
                Economy   = new EconomyManager(Data);
                Job       = new JobManager(Data, Warehouse, Economy, Npc, Props);
                Events    = new EventManager(Data, Job, Economy, ForkLift);
            }
        }

        /// <summary>Stores the first pallets of the inventory in the free slots of their category.</summary>
        protected static void StorePallets(DataManager data, WarehouseManager warehouse, int count)
        {
            foreach (var p in data.Inventory.Take(count).ToList())
                warehouse.AssignPallet(p.PalletId, warehouse.FindFreeSlot(p.Category).SlotId);
        }

        /// <summary>A Random whose draws follow the given samples, the last one repeating.</summary>
        private sealed class ScriptedRandom : Random
        {
            private readonly double[] _samples;
            private int _next;

            public ScriptedRandom(double[] samples) { _samples = samples; }

            protected override double Sample() => _samples[Math.Min(_next++, _samples.Length - 1)];
        }
    }
}
