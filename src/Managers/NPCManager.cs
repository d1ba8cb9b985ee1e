/*
 * Spawns and removes the NPCs of a warehouse shift: colleagues, a patrolling guard, a shift
 * leader, and delivery trucks with drivers. It keeps every entity it creates in fields so that
 * CleanUp can delete them all at once. Each spawn follows the same pattern: request a model with a
 * timeout, create the entity, strip its blip, then release the model. SpawnDeliveryTruck and
 * DespawnTruck are paired by dock index, and Tick keeps straying colleagues near the entrance.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using Fachlagerrist.Config;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Spawns fellow workers, security guard, and delivery truck drivers at the warehouse during shifts.
    /// </summary>
    public class NPCManager
    {
        private readonly List<Ped> _colleagues = new List<Ped>();
        private readonly List<Ped> _truckDrivers = new List<Ped>();
        private readonly List<Vehicle> _trucks = new List<Vehicle>();
        /// <summary>
        /// Records each truck's dock index so DespawnTruck can pick out the trucks of one dock;
        /// every truck added to _trucks gets an entry here too.
        /// </summary>
        private readonly Dictionary<Vehicle, int> _truckDocks = new Dictionary<Vehicle, int>();
        /// <summary>
        /// Holds colleagues already sent back toward the entrance, so Tick gives the wander task
        /// once per trip outside 50 m instead of on every call.
        /// </summary>
        private readonly HashSet<Ped> _retaskedColleagues = new HashSet<Ped>();
        private readonly Random _rng = new Random();
        private Ped _guard;
        private Ped _shiftLeader;

        public void SpawnShiftNPCs()
        {
            // The three spawns are independent, so a model that fails to load skips only that NPC.
            SpawnColleagues();
            SpawnGuard();
            SpawnShiftLeader();
        }

        private void SpawnColleagues()
        {
            string[] models = WarehouseConfig.ColleagueModels;

            // Spawns at most six colleagues, one per model in array order. For example, four
            // models give four colleagues. A model that does not load within 3000 ms skips its
            // slot and is not retried.
            for (int i = 0; i < Math.Min(6, models.Length); i++)
            {
                Model model = new Model(models[i]);
                if (!model.Request(3000)) continue;

                // Next's upper bound is exclusive, so the offset is a whole number from -15 to 14
                // on X and -10 to 9 on Y. Z is unchanged, so the ped stands at the entrance's
                // height.
                Vector3 pos = WarehouseConfig.WarehouseEntrance +
                              new Vector3(_rng.Next(-15, 15), _rng.Next(-10, 10), 0f);

                Ped colleague = World.CreatePed(model, pos);
                // The model is released here too, because continue skips the release at the end of
                // the loop.
                if (colleague == null || !colleague.Exists()) { model.MarkAsNoLongerNeeded(); continue; }

                colleague.Task.WanderAround(pos, 15f);
                colleague.RelationshipGroup = Game.Player.Character.RelationshipGroup;
                RemovePedBlip(colleague);
                _colleagues.Add(colleague);
                model.MarkAsNoLongerNeeded();
            }
        }

        private void SpawnGuard()
        {
            Model model = new Model("s_m_m_security_01");
            if (!model.Request(3000)) return;

            // The guard starts 5 m along X from the entrance.
            _guard = World.CreatePed(model, WarehouseConfig.WarehouseEntrance + new Vector3(5f, 0f, 0f));

            if (_guard != null)
            {
                RemovePedBlip(_guard);

                // Guard patrols warehouse
                TaskSequence seq = new TaskSequence();
                seq.AddTask.GoTo(WarehouseConfig.WarehouseEntrance, -1);
                seq.AddTask.Wait(3000);
                seq.AddTask.GoTo(WarehouseConfig.ShippingBay, -1);
                seq.AddTask.Wait(3000);
                // Closing with true makes the sequence repeat, so the guard loops between entrance
                // and shipping bay with 3 s pauses. The -1 on each GoTo gives that leg no timeout.
                seq.Close(true);
                _guard.Task.PerformSequence(seq);
                seq.Dispose();
            }
            model.MarkAsNoLongerNeeded();
        }

        private void SpawnShiftLeader()
        {
            Model model = new Model("s_m_m_warehouse_01");
            if (!model.Request(3000)) return;

            _shiftLeader = World.CreatePed(model, WarehouseConfig.OfficePosition);
            if (_shiftLeader != null)
            {
                // With a duration of -1 the leader stays at the office position with no time
                // limit.
                _shiftLeader.Task.StandStill(-1);
                RemovePedBlip(_shiftLeader);
            }
            model.MarkAsNoLongerNeeded();
        }

        public void SpawnDeliveryTruck(int dockIndex)
        {
            // An index past the configured docks spawns nothing.
            if (dockIndex >= WarehouseConfig.TruckDockPositions.Length) return;

            Vector3 dockPos = WarehouseConfig.TruckDockPositions[dockIndex];
            Model truckModel = new Model("phantom");

            if (!truckModel.Request(5000)) return;

            // The truck appears 20 m back along -Y from its dock, facing the dock heading, so its
            // driver has a short approach to make.
            Vehicle truck = World.CreateVehicle(truckModel,
                dockPos + new Vector3(0f, -20f, 0f), WarehouseConfig.TruckDockHeading);

            if (truck != null)
            {
                // Driver
                Model driverModel = new Model("s_m_m_truckdriver_01");
                if (driverModel.Request(3000))
                {
                    // The driver spawns beside the dock and is then placed straight into the
                    // truck's driver seat.
                    Ped driver = World.CreatePed(driverModel, dockPos + new Vector3(2f, 0f, 0f));
                    if (driver != null)
                    {
                        driver.SetIntoVehicle(truck, VehicleSeat.Driver);
                        driver.Task.DriveTo(truck, dockPos, 5f, 10f, DrivingStyle.Normal);
                        _truckDrivers.Add(driver);
                    }
                    driverModel.MarkAsNoLongerNeeded();
                }

                // The truck is tracked even when no driver could be created.
                _trucks.Add(truck);
                _truckDocks[truck] = dockIndex;
            }
            truckModel.MarkAsNoLongerNeeded();
        }

        public void DespawnTruck(int dockIndex)
        {
            // Every truck spawned for this dock is deleted, with the driver in its seat. The
            // entries stay in the lists, which CleanUp empties.
            foreach (Vehicle truck in _trucks)
            {
                // The lookup always finds the truck, since every truck in _trucks was given a dock
                // entry when it was added. Trucks deleted earlier fail Exists and are skipped, so
                // calling this again is harmless.
                if (_truckDocks[truck] != dockIndex || !truck.Exists()) continue;
                Ped driver = truck.Driver;
                // The deleted driver stays in _truckDrivers; the Exists check in CleanUp skips it
                // later.
                if (driver != null && driver.Exists()) { driver.MarkAsNoLongerNeeded(); driver.Delete(); }
                truck.MarkAsNoLongerNeeded();
                truck.Delete();
            }
        }

        public void Tick()
        {
            // Check if colleagues need re-tasking (if too far from warehouse)
            foreach (Ped colleague in _colleagues)
            {
                if (colleague.Exists())
                {
                    float dist = colleague.Position.DistanceTo(WarehouseConfig.WarehouseEntrance);
                    // Only colleagues more than 50 m from the entrance are re-tasked, into a wider
                    // 20 m wander radius than at spawn, once until they are back within 50 m.
                    if (dist > 50f)
                    {
                        if (_retaskedColleagues.Add(colleague))
                            colleague.Task.WanderAround(WarehouseConfig.WarehouseEntrance, 20f);
                    }
                    else _retaskedColleagues.Remove(colleague);
                }
            }
        }

        public void CleanUp()
        {
            // Exists checks skip entities already deleted, for example by DespawnTruck, before
            // each list is cleared.
            foreach (Ped p in _colleagues)
            {
                if (p.Exists()) { p.MarkAsNoLongerNeeded(); p.Delete(); }
            }
            _colleagues.Clear();
            _retaskedColleagues.Clear();

            foreach (Ped p in _truckDrivers)
            {
                if (p.Exists()) { p.MarkAsNoLongerNeeded(); p.Delete(); }
            }
            _truckDrivers.Clear();

            foreach (Vehicle v in _trucks)
            {
                if (v.Exists()) { v.MarkAsNoLongerNeeded(); v.Delete(); }
            }
            _trucks.Clear();
            // Clearing the dock map together with _trucks keeps the two in step for the next
            // shift.
            _truckDocks.Clear();

            // Both fields are set to null so that a later spawn starts from empty.
            if (_guard != null && _guard.Exists()) { _guard.MarkAsNoLongerNeeded(); _guard.Delete(); _guard = null; }
            if (_shiftLeader != null && _shiftLeader.Exists()) { _shiftLeader.MarkAsNoLongerNeeded(); _shiftLeader.Delete(); _shiftLeader = null; }
        }

        private static void RemovePedBlip(Ped ped)
        {
            if (ped == null || !ped.Exists()) return;
            int blip = Function.Call<int>(Hash.GET_BLIP_FROM_ENTITY, ped.Handle);
            // A handle of 0 means the ped has no blip, so there is nothing to remove. REMOVE_BLIP
            // takes a pointer to the handle.
            if (blip != 0) Function.Call(Hash.REMOVE_BLIP, new OutputArgument(blip));
        }
    }
}
