// Stand-in for the game's script hook (GTA), not the real library: the script base class, the
// game clock, the player, key and control state, and the in-memory world. The host (see
// Host.cs) advances the clock, holds keys down and raises the script's events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        /// <summary>The hook creates the script and then drives it; the newest script is the one driven.</summary>
        protected Script() { Host.Script = this; }

        public event EventHandler    Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler    Aborted;

        internal void RaiseTick()                    => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(KeyEventArgs e)   => KeyDown?.Invoke(this, e);
        internal void RaiseAborted()                 => Aborted?.Invoke(this, EventArgs.Empty);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptAttributes : Attribute
    {
        public string Author     { get; set; }
        public string SupportURL { get; set; }
    }

    public enum Control { Context, FrontendUp, FrontendDown, FrontendLeft, FrontendRight, FrontendAccept, FrontendCancel }

    public sealed class Player
    {
        internal Player(Ped character) { Character = character; }

        public Ped Character { get; }
        public int Money     { get; set; }
    }

    public static class Game
    {
        private static Player _player;

        /// <summary>Milliseconds of game time, advanced by the host.</summary>
        public static int GameTime { get; internal set; }

        /// <summary>The player and the player's ped are made with the world.</summary>
        public static Player Player
            => _player ??= new Player(World.CreatePed(new Model("mp_m_freemode_01"), new Vector3(0f, 0f, 0f)));

        internal static void Reset()
        {
            _player  = null;
            GameTime = 0;
        }

        public static bool IsKeyPressed(Keys key) => Host.HeldKeys.Contains(key);

        /// <summary>True in the tick in which the control's key goes down.</summary>
        public static bool IsControlJustPressed(Control control)
        {
            Keys key = control switch
            {
                Control.Context        => Keys.E,
                Control.FrontendUp     => Keys.Up,
                Control.FrontendDown   => Keys.Down,
                Control.FrontendLeft   => Keys.Left,
                Control.FrontendRight  => Keys.Right,
                Control.FrontendAccept => Keys.Return,
                _                      => Keys.Back,
            };
            return Host.JustPressedKeys.Contains(key);
        }
    }

    public static class World
    {
        private static int _nextHandle = 1;

        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<Blip>   Blips    = new List<Blip>();

        internal static int NextHandle() => _nextHandle++;

        internal static void Clear()
        {
            Entities.Clear();
            Blips.Clear();
        }

        private static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            return entity;
        }

        public static Ped CreatePed(Model model, Vector3 position) => Add(new Ped(model, position));

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
            => Add(new Vehicle(model, position, heading));

        public static Prop CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround)
            => Add(new Prop(model, position));

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip(null, position);
            Blips.Add(blip);
            return blip;
        }

        public static Prop[] GetNearbyProps(Vector3 position, float radius)
            => Entities.OfType<Prop>().Where(p => p.Exists() && p.Position.DistanceTo(position) <= radius).ToArray();
    }
}
