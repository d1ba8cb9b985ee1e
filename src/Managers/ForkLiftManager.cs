using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Fachlagerrist.Core;
using Fachlagerrist.Config;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Manages forklift spawning, fork height/tilt, and pallet attachment.
    /// </summary>
    public class ForkLiftManager
    {
        /// <summary>
        /// Fallback span, in metres, used until the bone has moved at least 5 cm.
        /// </summary>
        private const float ForkBoneDefaultRange = 2.0f;
        private readonly DataManager _data;

        public Vehicle    ForkLift          { get; private set; }
        public float      ForkHeight        { get; private set; }
        public float      ForkTiltAngle     { get; private set; }
        public Pallet     AttachedPallet    { get; private set; }
        public Prop       PalletProp        { get; private set; }
        private bool      _playerWasInForklift;

        // True while the player is in the forklift and the engine is running.
        public bool       IsEngineOn        { get; private set; }

        // Cargo (pallet) HP: 0-100. Decreases on collision or fork drop; pallet destroyed at 0.
        public int        CarriedPalletHealth { get; private set; } = 100;
        // Raw fork bone calibration — set on first accurate read.
        private float _forkBoneMin = float.MaxValue;
        /// <summary>
        /// The min and max start reversed so the first reading sets both.
        /// </summary>
        private float _forkBoneMax = float.MinValue;
        /// <summary>
        /// Sentinel meaning no earlier pallet height, so a first read or re-grab cannot count as a
        /// drop.
        /// </summary>
        private const float PalletLastDropZ_Init = float.MinValue;
        private float _lastPalletZ = PalletLastDropZ_Init;

        // Normalised fork height 0.0 (lowest) – 1.0 (fully up) computed from bone position.
        public float ForkHeightNormalized { get; private set; }

        public bool IsDefective { get; private set; }

        /// <summary>Set when a pallet goes defective (e.g. dropped from fork). Used by JobManager to spawn a new pallet.</summary>
        public string LastDamagedPalletId { get; private set; }

        // Ordered list of candidate bone names — checked in priority order.
        // The first one that is valid on this vehicle model is used.
        private static readonly string[] _forkBoneNames = new[]
        {
            "fork_lft", "forks", "fork", "lift_arm_l", "lift"
        };

        public ForkLiftManager(DataManager data)
        {
            _data = data;
        }

        // ------------------------------------------------------------------ //
        //  Spawn / despawn                                                     //
        // ------------------------------------------------------------------ //

        public void SpawnForklift()
        {
            // Only one forklift exists at a time; calling this again keeps the current one.
            if (ForkLift != null && ForkLift.Exists()) return;

            var model = new Model("forklift");
            // Waits up to 5000 ms for the model; the null check below covers a failed spawn.
            model.Request(5000);

            ForkLift = World.CreateVehicle(model,
                WarehouseConfig.ForkLiftParkingSpots[0],
                WarehouseConfig.ForkLiftParkHeading);

            if (ForkLift != null)
            {
                // This engine cap works alongside EnforceSpeedLimit, which clamps speed while the
                // player drives.
                ForkLift.MaxSpeed            = WarehouseConfig.ForkLiftMaxSpeed;
                ForkLift.EnginePowerMultiplier = 0.6f;
                ForkHeight    = 0f;
                ForkTiltAngle = 0f;
                IsDefective   = false;
            }

            model.MarkAsNoLongerNeeded();
        }

        public void SetDefective(bool defective)
        {
            IsDefective = defective;
            // Lowering engine health shows visible damage; setting defective to false leaves the
            // health as it is.
            if (defective && ForkLift != null && ForkLift.Exists())
                ForkLift.EngineHealth = 200f;
        }

        public void Tick()
        {
            if (ForkLift == null || !ForkLift.Exists()) return;

            bool playerInside = Game.Player.Character.IsInVehicle(ForkLift);

            // A defective forklift skips fork reading, cargo damage and the speed clamp, but still
            // tracks entry and exit.
            if (playerInside && !IsDefective)
            {
                ReadActualForkState();
                CheckTipOverPhysics();
                EnforceSpeedLimit();
            }

            // Entry and exit fire once each, on the change of state rather than every tick.
            if (playerInside && !_playerWasInForklift) OnPlayerEntered();
            else if (!playerInside && _playerWasInForklift) OnPlayerExited();
            _playerWasInForklift = playerInside;
        }

        /// <summary>
        /// Reads the actual fork bone world position, computes normalised height for
        /// the progress bar, and resets the tilt angle.
        /// </summary>
        private void ReadActualForkState()
        {
            if (ForkLift == null) return;

            // Uses only the first valid bone in priority order, so model variants with different
            // bone names still work.
            foreach (string boneName in _forkBoneNames)
            {
                EntityBone bone = ForkLift.Bones[boneName];
                if (!bone.IsValid) continue;

                // Height is taken relative to the vehicle so driving up a slope does not read as
                // lifting.
                float currentZ = bone.Position.Z - ForkLift.Position.Z;

                if (currentZ < _forkBoneMin) _forkBoneMin = currentZ;
                if (currentZ > _forkBoneMax) _forkBoneMax = currentZ;

                float range = _forkBoneMax - _forkBoneMin;
                if (range < 0.05f) range = ForkBoneDefaultRange;

                // Example: min 0.2, max 2.2, current 1.2 gives (1.2 − 0.2) / 2.0 = 0.5, so
                // ForkHeight is 2.5.
                ForkHeightNormalized = Math.Max(0f, Math.Min(1f, (currentZ - _forkBoneMin) / range));
                ForkHeight = ForkHeightNormalized * WarehouseConfig.ForkMaxHeight;
                break;
            }

            ForkTiltAngle = 0f;
        }

        // Reset the calibrated bone range (called when the player enters the forklift)
        private void ResetForkCalibration()
        {
            _forkBoneMin = float.MaxValue;
            _forkBoneMax = float.MinValue;
            ForkHeightNormalized = 0f;
        }

        // ------------------------------------------------------------------ //
        //  Cargo damage                                                        //
        // ------------------------------------------------------------------ //

        private int _collisionCooldown;

        private void CheckTipOverPhysics()
        {
            if (ForkLift == null || AttachedPallet == null || PalletProp == null || !PalletProp.Exists()) return;

            float currentZ = PalletProp.Position.Z;
            // While NumPad2 is held, no drop check is made, so a fast deliberate lower there is
            // not a drop.
            bool lowerKeyHeld = Game.IsKeyPressed(Keys.NumPad2);

            // Drop event: fork lowered suddenly by more than 3 m since last tick
            if (!lowerKeyHeld && _lastPalletZ != PalletLastDropZ_Init && currentZ < _lastPalletZ - 3.0f)
            {
                ApplyCargoHit(35, "~r~Ware heruntergefallen!");
                _lastPalletZ = PalletLastDropZ_Init;
                return;
            }
            // The height is stored every tick, so a drop means more than 3 m between two ticks,
            // not in total.
            _lastPalletZ = currentZ;

            // Collision while driving fast (rate-limited: at most once per 2 s)
            if (ForkLift.HasCollided && ForkLift.Speed > 4.0f && Game.GameTime > _collisionCooldown)
            {
                _collisionCooldown = Game.GameTime + 2000;
                ApplyCargoHit(25, "~o~Kollision! Ware beschädigt.");
            }
        }

        /// <summary>
        /// Reduces CarriedPalletHealth by <paramref name="damage"/> and notifies the player.
        /// When health reaches 0 the pallet is destroyed (detached + marked damaged).
        /// </summary>
        private void ApplyCargoHit(int damage, string message)
        {
            // Health is clamped at 0 so it never goes negative; three 35-point drops destroy the
            // pallet.
            CarriedPalletHealth = Math.Max(0, CarriedPalletHealth - damage);

            if (CarriedPalletHealth <= 0)
            {
                Notification.Show($"{message}~n~~r~Ware zerstört! ~w~Hebe sie auf und entsorge sie.");
                // The damaged flag sets LastDamagedPalletId, and the sentinel reset is repeated so
                // no stale height is left.
                DetachPallet(true);
                _lastPalletZ = PalletLastDropZ_Init;
            }
            else
            {
                string hpBar = BuildHealthBar(CarriedPalletHealth);
                string hpColour = CarriedPalletHealth > 60 ? "~g~" : CarriedPalletHealth > 30 ? "~y~" : "~r~";
                Notification.Show($"{message}~n~Zustand: {hpColour}{hpBar} {CarriedPalletHealth}%");
            }
        }

        /// <summary>Builds a 10-segment ASCII health bar.</summary>
        private static string BuildHealthBar(int hp)
        {
            // Rounds to the nearest segment: 35 HP gives 4 filled, 45 gives 5 (midpoints round to
            // even).
            int filled = (int)Math.Round(hp / 10.0); // 0-10 segments
            return new string('█', filled) + new string('░', 10 - filled);
        }

        private void EnforceSpeedLimit()
        {
            if (ForkLift == null) return;
            if (ForkLift.Speed > WarehouseConfig.ForkLiftMaxSpeed)
                ForkLift.Speed = WarehouseConfig.ForkLiftMaxSpeed;
        }

        // ------------------------------------------------------------------ //
        //  Pallet attach / detach                                            //
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Registers a pallet prop that is already on the forks (mesh attached in JobManager).
        /// No duplicate prop is spawned here.
        /// </summary>
        public bool RegisterCarriedPallet(Prop existingProp, Pallet pallet)
        {
            // Only one pallet can be carried; a second registration is refused until DetachPallet.
            if (AttachedPallet != null) return false;
            if (existingProp == null || !existingProp.Exists()) return false;

            PalletProp = existingProp;
            AttachedPallet = pallet;
            pallet.IsPickedUp = true;
            // Starting from the current prop height stops the first tick from looking like a drop.
            _lastPalletZ                = existingProp.Position.Z;
            CarriedPalletHealth         = 100;

            return true;
        }

        public void DetachPallet(bool damaged = false)
        {
            // The prop reference is released but not deleted, since the prop is not created here.
            _lastPalletZ = PalletLastDropZ_Init;
            PalletProp = null;
            if (AttachedPallet != null)
            {
                if (damaged)
                {
                    AttachedPallet.IsDamaged = true;
                    LastDamagedPalletId          = AttachedPallet.PalletId;
                    Notification.Show("~r~Ware beschädigt! ~w~Hebe sie auf und wirf sie weg.");
                }

                AttachedPallet.IsPickedUp = false;
                AttachedPallet = null;
            }
        }

        /// <summary>
        /// JobManager clears the id after spawning a replacement, so the same damage is not handled
        /// twice.
        /// </summary>
        public void ClearLastDamagedPalletId()
        {
            LastDamagedPalletId = null;
        }

        // ------------------------------------------------------------------ //
        //  Cleanup                                                             //
        // ------------------------------------------------------------------ //

        /// <summary>Called when the player enters the forklift.</summary>
        private void OnPlayerEntered()
        {
            IsEngineOn = true;
            ResetForkCalibration();
        }

        /// <summary>Called when the player exits the forklift.</summary>
        private void OnPlayerExited()
        {
            IsEngineOn = false;
        }

        public void CleanUp()
        {
            DetachPallet();
            if (ForkLift != null && ForkLift.Exists())
            {
                // The handle is marked as no longer needed before Delete, so the game stops
                // keeping the entity.
                ForkLift.MarkAsNoLongerNeeded();
                ForkLift.Delete();
                ForkLift = null;
            }
        }

        // ------------------------------------------------------------------ //
        //  Proximity helpers                                                  //
        // ------------------------------------------------------------------ //

        public bool IsPlayerNearForklift()
        {
            if (ForkLift == null || !ForkLift.Exists()) return false;
            // Three metres, measured in 3D, so height also counts.
            return Game.Player.Character.Position.DistanceTo(ForkLift.Position) <= WarehouseConfig.ForkLiftInteractRadius;
        }
    }
}
