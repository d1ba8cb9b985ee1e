// Stand-in only, not part of the real script hook: plays the hook's and the game's part for
// the example host and the tests. It advances the game clock a fixed step a tick, holds keys
// down, raises the script's Tick, KeyDown and Aborted events, moves the player and the
// player's vehicle, sets fork height and collisions, and keeps what the mod shows.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public static class Host
    {
        /// <summary>Game time that one tick advances, in milliseconds.</summary>
        public const int TickMs = 50;
        /// <summary>How close a vehicle must be for the player to get in.</summary>
        private const float EnterRadius = 5f;

        private static readonly HashSet<Keys> _heldLastTick = new HashSet<Keys>();
        private static Vehicle _bumped;

        internal static readonly HashSet<Keys> HeldKeys        = new HashSet<Keys>();
        internal static readonly HashSet<Keys> JustPressedKeys = new HashSet<Keys>();

        internal static Script Script { get; set; }
        /// <summary>Every notification since the world was made, in order.</summary>
        public static List<string> Notifications { get; } = new List<string>();
        /// <summary>The help text shown in the last tick, or null.</summary>
        public static string HelpText { get; internal set; }
        /// <summary>Every text drawn in the last tick, with its screen position.</summary>
        public static List<(string Text, float X, float Y)> ScreenText { get; } = new List<(string, float, float)>();

        public static IEnumerable<Blip>   Blips    => World.Blips.Where(b => b.Exists());
        public static IEnumerable<Entity> Entities => World.Entities.Where(e => e.Exists());
        public static Vehicle PlayerVehicle
            => Game.Player.Character.IsInVehicle() ? Game.Player.Character.Vehicle : null;

        /// <summary>A fresh world: no entities, blips, keys or notifications, and the clock at 0.</summary>
        public static void Reset()
        {
            World.Clear();
            Game.Reset();
            HeldKeys.Clear();
            _heldLastTick.Clear();
            JustPressedKeys.Clear();
            Notifications.Clear();
            ScreenText.Clear();
            HelpText = null;
            Script   = null;
            _bumped  = null;
        }

        public static void Tick()
        {
            Game.GameTime += TickMs;
            JustPressedKeys.Clear();
            JustPressedKeys.UnionWith(HeldKeys.Except(_heldLastTick));
            _heldLastTick.Clear();
            _heldLastTick.UnionWith(HeldKeys);
            HelpText = null;
            ScreenText.Clear();
            Script?.RaiseTick();
            if (_bumped != null)
            {
                // The collision lasts one tick and stops the vehicle.
                _bumped.HasCollided = false;
                _bumped.Speed       = 0f;
                _bumped             = null;
            }
        }

        /// <summary>Runs ticks until the given game time has passed.</summary>
        public static void Wait(int ms)
        {
            for (int passed = 0; passed < ms; passed += TickMs) Tick();
        }

        /// <summary>Holds the key for one tick, then releases it for one tick.</summary>
        public static void Press(Keys key) => Hold(key, TickMs);

        /// <summary>Raises KeyDown, holds the key while the given game time passes, then releases it for one tick.</summary>
        public static void Hold(Keys key, int ms)
        {
            HeldKeys.Add(key);
            Script?.RaiseKeyDown(new KeyEventArgs(key));
            Wait(ms);
            HeldKeys.Remove(key);
            Tick();
        }

        public static void Abort() => Script?.RaiseAborted();

        /// <summary>Puts the player, or the vehicle the player sits in, at the position.</summary>
        public static void Goto(Vector3 position)
        {
            if (PlayerVehicle != null) PlayerVehicle.Position = position;
            else Game.Player.Character.Position = position;
        }

        public static void Turn(float heading)
        {
            if (PlayerVehicle != null) PlayerVehicle.Heading = heading;
            else Game.Player.Character.Heading = heading;
        }

        /// <summary>Puts the player into the driver's seat of the nearest vehicle in reach.</summary>
        public static bool Enter()
        {
            var ped     = Game.Player.Character;
            var vehicle = World.Entities.OfType<Vehicle>()
                .Where(v => v.Exists() && v.Position.DistanceTo(ped.Position) <= EnterRadius)
                .OrderBy(v => v.Position.DistanceTo(ped.Position))
                .FirstOrDefault();
            if (vehicle == null) return false;
            ped.SetIntoVehicle(vehicle, VehicleSeat.Driver);
            return true;
        }

        public static void Leave() => Game.Player.Character.LeaveVehicle();

        public static void Forks(float height)
        {
            if (PlayerVehicle != null) PlayerVehicle.ForkHeight = height;
        }

        /// <summary>The player's vehicle collides at the given speed during the next tick.</summary>
        public static void Bump(float speed)
        {
            _bumped = PlayerVehicle;
            if (_bumped == null) return;
            _bumped.Speed       = speed;
            _bumped.HasCollided = true;
        }
    }
}
