// Stand-in for the game's script hook (GTA), not the real library: entities, models and blips
// of an in-memory world. Entities keep what is set on them, a ped in a vehicle stands where
// the vehicle stands, and a vehicle's bones stand at the vehicle raised by its fork height.
// There is no physics and no AI: ped tasks are accepted and do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Entity
    {
        private bool _deleted;

        internal Entity(Model model, Vector3 position, float heading)
        {
            Handle   = World.NextHandle();
            Model    = model;
            Position = position;
            Heading  = heading;
        }

        public int          Handle       { get; }
        public Model        Model        { get; }
        public virtual Vector3 Position  { get; set; }
        public float        Heading      { get; set; }
        public bool         IsInvincible { get; set; }
        internal Blip       AttachedBlip { get; private set; }

        public bool Exists() => !_deleted;

        public void Delete()
        {
            // A deleted entity takes its blip with it.
            _deleted = true;
            AttachedBlip?.Delete();
        }

        /// <summary>
        /// Does nothing in this stub; in the script hook it hands the entity back to the game for
        /// clean-up.
        /// </summary>
        public void MarkAsNoLongerNeeded() { }

        public Blip AddBlip()
        {
            AttachedBlip = new Blip(this, Position);
            World.Blips.Add(AttachedBlip);
            return AttachedBlip;
        }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position, 0f) { }
    }

    public sealed class Ped : Entity
    {
        internal readonly Dictionary<int, (int Drawable, int Texture)> Components =
            new Dictionary<int, (int Drawable, int Texture)>();

        internal Ped(Model model, Vector3 position) : base(model, position, 0f) { }

        internal Vehicle Vehicle { get; private set; }

        public TaskInvoker       Task              { get; } = new TaskInvoker();
        public RelationshipGroup RelationshipGroup { get; set; }

        public override Vector3 Position
        {
            get
            {
                // A deleted vehicle leaves the ped standing where it was.
                if (Vehicle != null && !Vehicle.Exists()) LeaveVehicle();
                return Vehicle != null ? Vehicle.Position : base.Position;
            }
            set => base.Position = value;
        }

        internal (int Drawable, int Texture) Component(int component)
            => Components.TryGetValue(component, out var value) ? value : (0, 0);

        public bool IsInVehicle() => Vehicle != null && Vehicle.Exists();

        public bool IsInVehicle(Vehicle vehicle) => IsInVehicle() && Vehicle == vehicle;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat) => Vehicle = vehicle;

        internal void LeaveVehicle()
        {
            if (Vehicle != null) base.Position = Vehicle.Position;
            Vehicle = null;
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading) { }

        internal float ForkHeight { get; set; }

        public float Speed                 { get; set; }
        public bool  HasCollided           { get; internal set; }
        public float MaxSpeed              { get; set; }
        public float EnginePowerMultiplier { get; set; }
        public float EngineHealth          { get; set; } = 1000f;
        public bool  IsEngineRunning       { get; set; }
        /// <summary>The ped in the vehicle, or null; the stand-in has only the driver's seat.</summary>
        public Ped   Driver => World.Entities.OfType<Ped>().FirstOrDefault(p => p.Exists() && p.IsInVehicle(this));

        public EntityBoneCollection Bones => new EntityBoneCollection(this);
    }

    public sealed class EntityBoneCollection
    {
        private readonly Vehicle _vehicle;

        internal EntityBoneCollection(Vehicle vehicle) { _vehicle = vehicle; }

        /// <summary>
        /// The bone name is ignored, so every name gives the same bone at the vehicle's fork
        /// height. In the script hook, each name gives its own bone, or an invalid one.
        /// </summary>
        public EntityBone this[string boneName] => new EntityBone(_vehicle);
    }

    public sealed class EntityBone
    {
        private readonly Vehicle _vehicle;

        internal EntityBone(Vehicle vehicle) { _vehicle = vehicle; }

        public bool    IsValid  => _vehicle.Exists();
        public Vector3 Position => _vehicle.Position + new Vector3(0f, 0f, _vehicle.ForkHeight);
    }

    public sealed class Blip
    {
        private readonly Entity  _entity;
        private readonly Vector3 _position;
        private bool             _deleted;

        internal Blip(Entity entity, Vector3 position)
        {
            Handle    = World.NextHandle();
            _entity   = entity;
            _position = position;
        }

        public int        Handle       { get; }
        public BlipSprite Sprite       { get; set; }
        public BlipColor  Color        { get; set; }
        public float      Scale        { get; set; } = 1f;
        public string     Name         { get; set; } = string.Empty;
        public bool       ShowRoute    { get; set; }
        public bool       IsShortRange { get; set; }
        /// <summary>A blip on an entity follows it.</summary>
        public Vector3    Position     => _entity != null ? _entity.Position : _position;

        public bool Exists() => !_deleted;

        public void Delete() => _deleted = true;
    }

    /// <summary>A model named by its lower-case name's hash, so a name and a PedHash of the same model are equal.</summary>
    public struct Model : IEquatable<Model>
    {
        public Model(string name)
        {
            Name = name;
            Hash = HashOf(name);
        }

        public Model(PedHash hash)
        {
            Name = hash.ToString();
            Hash = (int)hash;
        }

        public string Name     { get; }
        internal int  Hash     { get; }
        /// <summary>
        /// Any nonzero hash counts as valid here, even one for a name that no model has, whereas
        /// the script hook asks the game whether the model exists.
        /// </summary>
        public bool   IsValid  => Hash != 0;
        /// <summary>Every valid model is in memory at once.</summary>
        public bool   IsLoaded => IsValid;

        /// <summary>
        /// Returns at once without loading anything or using the timeout, unlike the script hook,
        /// which streams the model in.
        /// </summary>
        public bool Request(int timeout) => IsLoaded;

        public void MarkAsNoLongerNeeded() { }

        /// <summary>
        /// Every model gets the same fixed box here, 1.2 by 1.2 by 1.0, whereas the script hook
        /// returns the model's own size.
        /// </summary>
        public void GetDimensions(ref Vector3 minimum, ref Vector3 maximum)
        {
            minimum = new Vector3(-0.6f, -0.6f, -0.5f);
            maximum = new Vector3(0.6f, 0.6f, 0.5f);
        }

        /// <summary>Jenkins one-at-a-time hash of the lower-case name.</summary>
        internal static int HashOf(string name)
        {
            uint h = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                h += c;
                h += h << 10;
                h ^= h >> 6;
            }
            h += h << 3;
            h ^= h >> 11;
            h += h << 15;
            return unchecked((int)h);
        }

        public bool Equals(Model other) => Hash == other.Hash;
        public override bool Equals(object obj) => obj is Model other && Equals(other);
        public override int GetHashCode() => Hash;
        public static bool operator ==(Model left, Model right) => left.Equals(right);
        public static bool operator !=(Model left, Model right) => !left.Equals(right);
    }

    public enum PedHash
    {
        /// <summary>The hash of "mp_f_freemode_01".</summary>
        FreemodeFemale01 = unchecked((int)0x9C9EFFD8),
    }

    public enum BlipSprite { Standard, Crate, Warehouse, Waypoint }

    public enum BlipColor { Green, Yellow }

    public enum VehicleSeat { Driver }

    public enum DrivingStyle { Normal }

    public struct RelationshipGroup { }

    public class TaskInvoker
    {
        public void WanderAround(Vector3 position, float radius) { }
        public void StandStill(int duration) { }
        public void DriveTo(Vehicle vehicle, Vector3 target, float radius, float speed, DrivingStyle style) { }
        public void PerformSequence(TaskSequence sequence) { }
        public void GoTo(Vector3 position, int timeout) { }
        public void Wait(int duration) { }
    }

    public sealed class TaskSequence : IDisposable
    {
        public TaskInvoker AddTask { get; } = new TaskInvoker();
        public void Close(bool repeat) { }
        public void Dispose() { }
    }
}
