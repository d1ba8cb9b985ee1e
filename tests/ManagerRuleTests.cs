/*
 * Checks the rules beneath the jobs by calling the managers directly instead of pressing keys:
 * random events, pay and deductions, shift history, the slot grid with its validation and audit,
 * box props, recovery from a bad save file, trucks and the forklift's pallet handling. Most tests
 * build the joined managers through Managers. Time moves with Host.Wait, and SetRandom fixes the
 * random rolls so each outcome is known in advance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using Fachlagerrist.Config;
using Fachlagerrist.Core;
using Fachlagerrist.Managers;
using Xunit;

namespace Fachlagerrist.Tests
{
    /// <summary>The random events job and the rules the jobs rest on, through the managers as Main joins them.</summary>
    public class ManagerRuleTests : TestWorld
    {
        /// <summary>
        /// Builds pallets of the Food category so that, in the grid, only aisle B and the open
        /// aisle F accept them.
        /// </summary>
        private static List<Pallet> NewPallets(int count)
            => Enumerable.Range(0, count).Select(i => Pallet.Create("FOO-" + i, "Foo", "Food", 40f, "ORDER")).ToList();

        /// <summary>
        /// The roll 0.1 would hit, yet no event comes before the shift or at clock-in. One tick
        /// short of ten minutes nothing happens, and 0.5 at ten minutes misses. Ten minutes later
        /// 0.1 then 0.55 gives a breakdown, and another ten minutes with 0.1 then 0.35 gives an
        /// express pick list.
        /// </summary>
        [Fact]
        public void RandomEvents_RollEveryTenMinutesBreakdownAndExpressWithDeadline()
        {
            var m = new Managers();
            // A roll that would hit: none comes at clock-in, only 10 minutes into the shift.
            SetRandom(m.Events, 0.1, 0.55);
            m.Events.Tick();
            m.Job.StartShift(8);
            m.ForkLift.SpawnForklift();
            m.Events.Tick();
            m.Events.StartEventCycle();
            Host.Wait(600000 - Host.TickMs);
            m.Events.Tick();
            Assert.Empty(m.Events.ActiveEvents);

            SetRandom(m.Events, 0.5);
            Host.Wait(Host.TickMs);
            m.Events.Tick();
            Assert.Empty(m.Events.ActiveEvents);

            SetRandom(m.Events, 0.1, 0.55);
            Host.Wait(600000);
            m.Events.Tick();
            Assert.True(m.ForkLift.IsDefective);
            Assert.True(Notified("[BREAKDOWN]"));

            StorePallets(m.Data, m.Warehouse, 2);
            SetRandom(m.Events, 0.1, 0.35);
            Host.Wait(600000);
            m.Events.Tick();
            var list = m.Job.ActivePickLists.Single();
            Assert.True(list.IsExpress);

            // The express deadline is moved into the past. After two job ticks the list is closed
            // with a deduction of 40 and one error.
            list.Deadline = DateTime.Now.AddSeconds(-1);
            m.Job.Tick();
            m.Job.Tick();
            Assert.True(list.IsComplete);
            Assert.Equal(40f, m.Job.CurrentShift.TotalDeductions);
            Assert.Equal(1, m.Job.CurrentShift.ErrorCount);
        }

        /// <summary>
        /// Real time is capped at the planned 40 minutes, and 5 real minutes make one paid hour, so
        /// 60 minutes pay 8 × 16.5 = 132 rather than 198. Adding the 50 error-free bonus gives 182.
        /// Applying every deduction type once adds 295 and 4 errors, and finalizing that shift adds
        /// no further bonus.
        /// </summary>
        [Fact]
        public void Economy_PayIsCappedAtPlanAndBonusesAndDeductionsHaveTheirAmounts()
        {
            var m     = new Managers();
            var shift = new ShiftData { StartTime = DateTime.Now.AddMinutes(-60), PlannedRealMinutes = 40f, HourlyWage = 16.5f };
            m.Economy.FinalizeShift(shift);
            Assert.Equal(132f, shift.BasePay, 2);
            Assert.Equal(50f, shift.TotalBonuses);
            Assert.Equal(182, Game.Player.Money);

            var other = new ShiftData { StartTime = DateTime.Now, PlannedHours = 8, HourlyWage = 16.5f };
            m.Economy.ApplyBonus(other, BonusType.ExpressComplete);
            m.Economy.ApplyBonus(other, BonusType.InventoryAccurate);
            foreach (DeductionType type in Enum.GetValues(typeof(DeductionType)))
                m.Economy.ApplyDeduction(other, type);
            Assert.Equal(50f, other.TotalBonuses);
            Assert.Equal(80f + 25f + 150f + 40f, other.TotalDeductions);
            Assert.Equal(4, other.ErrorCount);
            Assert.Equal(4, m.Data.Save.Stats.TotalErrors);
            m.Economy.FinalizeShift(other);
            Assert.Equal(50f, other.TotalBonuses);
        }

        /// <summary>
        /// Twenty-one finalized shifts keep only the last 20 in the saved list, dropping the first,
        /// while TotalShifts still counts all 21.
        /// </summary>
        [Fact]
        public void Economy_KeepsTheLastTwentyShifts()
        {
            var m      = new Managers();
            var shifts = Enumerable.Range(0, 21).Select(_ => new ShiftData { StartTime = DateTime.Now, PlannedHours = 8 }).ToList();
            shifts.ForEach(m.Economy.FinalizeShift);

            Assert.Equal(shifts.Skip(1).Select(s => s.ShiftId), m.Data.Save.Shifts.Select(s => s.ShiftId));
            Assert.Equal(21, m.Data.Save.Stats.TotalShifts);
        }

        /// <summary>
        /// The grid has 144 slots; aisle A takes Electronics, E takes Industrial and F takes
        /// anything. A Food search takes B-01-1, then F-01-1, then B-02-1. Once every lowest level
        /// is occupied it moves up to B-01-2.
        /// </summary>
        [Fact]
        public void Warehouse_GridCategoriesAndFreeSlotOrder()
        {
            var wh = new Managers().Warehouse;

            Assert.Equal(144, wh.TotalSlots);
            Assert.Equal("Electronics", wh.SlotGrid["A-01-1"].AllowedCategory);
            Assert.Equal("Industrial", wh.SlotGrid["E-06-4"].AllowedCategory);
            Assert.Equal("", wh.SlotGrid["F-01-1"].AllowedCategory);
            Assert.Equal("B-01-1", wh.FindFreeSlot("Food").SlotId);
            wh.SlotGrid["B-01-1"].IsOccupied = true;
            Assert.Equal("F-01-1", wh.FindFreeSlot("Food").SlotId);
            wh.SlotGrid["F-01-1"].IsOccupied = true;
            Assert.Equal("B-02-1", wh.FindFreeSlot("Food").SlotId);
            foreach (var s in wh.SlotGrid.Values.Where(s => s.LevelIndex == 0)) s.IsOccupied = true;
            Assert.Equal("B-01-2", wh.FindFreeSlot("Food").SlotId);
        }

        /// <summary>
        /// The checks run in a fixed order: slot exists, slot is free, pallet is in inventory,
        /// aisle allows the category. An unknown pallet in an occupied slot gets the occupied
        /// reason first, which proves that occupancy is checked before inventory. Food fails in A
        /// but passes in the open aisle F.
        /// </summary>
        [Fact]
        public void Warehouse_ValidateStorageChecksInOrder()
        {
            var m = new Managers();
            m.Data.Inventory.AddRange(NewPallets(2));
            string food = m.Data.Inventory[0].PalletId;
            m.Warehouse.AssignPallet(m.Data.Inventory[1].PalletId, "B-01-1");

            Assert.Equal("Lagerplatz nicht gefunden.", m.Warehouse.ValidateStorage(food, "Z-99-9").reason);
            Assert.Equal("Lagerplatz ist bereits belegt.", m.Warehouse.ValidateStorage("NONE", "B-01-1").reason);
            Assert.Equal("Palette nicht im Inventar.", m.Warehouse.ValidateStorage("NONE", "A-01-1").reason);
            Assert.StartsWith("Falsche Gasse!", m.Warehouse.ValidateStorage(food, "A-01-1").reason);
            Assert.True(m.Warehouse.ValidateStorage(food, "F-01-1").valid);
        }

        /// <summary>
        /// The audit finds three kinds of mismatch: a slot held by a pallet missing from inventory,
        /// a pallet whose stored slot differs from the slot that holds it, and a pallet naming a
        /// slot that is not occupied.
        /// </summary>
        [Fact]
        public void Warehouse_InventoryCheckFindsBothDirections()
        {
            var m = new Managers();
            m.Data.Inventory.AddRange(NewPallets(3));
            var p = m.Data.Inventory;
            m.Warehouse.AssignPallet(p[0].PalletId, "B-01-1");
            Assert.Empty(m.Warehouse.RunInventoryCheck());

            m.Warehouse.SlotGrid["B-02-1"].IsOccupied = true;
            m.Warehouse.SlotGrid["B-02-1"].OccupiedByPalletId = "GONE";
            m.Warehouse.AssignPallet(p[1].PalletId, "B-03-1");
            p[1].AssignedSlotId = "B-04-1";
            p[2].AssignedSlotId = "B-05-1";

            var issues = m.Warehouse.RunInventoryCheck();
            Assert.Contains(issues, i => i.Contains("GONE fehlt im Inventar"));
            Assert.Contains(issues, i => i.Contains("falschen Slot-Eintrag (B-04-1)"));
            Assert.Contains(issues, i => i.Contains("Slot B-05-1 nicht belegt"));
        }

        /// <summary>
        /// With three boxes, discarding one and delivering another returns false. A repeated
        /// delivery is counted once. The last delivery returns true, because discarded boxes count
        /// toward completion.
        /// </summary>
        [Fact]
        public void Props_AllDeliveredCountsDiscardedAndRepeatedDeliveryOnce()
        {
            var props   = new PropSpawnManager();
            var pallets = NewPallets(3);
            props.SpawnBoxes(pallets);

            Assert.False(props.DiscardBox(pallets[0].PalletId));
            Assert.False(props.DeliverBox(pallets[1].PalletId, 0));
            Assert.False(props.DeliverBox(pallets[1].PalletId, 0));
            Assert.Equal(1, props.DeliveredBoxes);
            Assert.True(props.DeliverBox(pallets[2].PalletId, 0));
        }

        /// <summary>
        /// Nine boxes go to zone 2. Every slot there must end with a stack of exactly four, each
        /// box more than 0.9 m above the one below. "Zone full" is shown, yet all nine count as
        /// delivered.
        /// </summary>
        [Fact]
        public void Props_StackAtMostFourBoxesASlot()
        {
            var props   = new PropSpawnManager();
            var pallets = NewPallets(9);
            props.SpawnBoxes(pallets);

            pallets.ForEach(p => props.DeliverBox(p.PalletId, 2));

            foreach (var slot in WarehouseConfig.StorageSlotsByZone[2])
            {
                var stack = World.GetNearbyProps(slot, 4f).Select(p => p.Position.Z).OrderBy(z => z).ToList();
                Assert.Equal(4, stack.Count);
                Assert.True(stack.Zip(stack.Skip(1), (a, b) => b - a).All(d => d > 0.9f));
            }
            Assert.True(Notified("Zone full"));
            Assert.Equal(9, props.DeliveredBoxes);
        }

        /// <summary>
        /// An unparsable save file gives empty data and a load error notification. The next save
        /// keeps the bad content in a .bak copy.
        /// </summary>
        [Fact]
        public void Data_CorruptFileFallsBackToEmptyDataAndIsKept()
        {
            Directory.CreateDirectory(SaveDir);
            File.WriteAllText(Path.Combine(SaveDir, "SaveData.json"), "{ not json");

            var data = new DataManager();

            Assert.Equal(0, data.Save.Stats.TotalShifts);
            Assert.Empty(data.Save.Shifts);
            Assert.True(Notified("Fehler beim Laden von SaveData.json"));
            data.SaveAll();
            Assert.Equal("{ not json", File.ReadAllText(Path.Combine(SaveDir, "SaveData.json.bak")));
        }

        /// <summary>
        /// Trucks are despawned by dock index, not by spawn order. The remaining truck stands 20 m
        /// back along Y from dock 1.
        /// </summary>
        [Fact]
        public void Npc_DespawnTruckDeletesTheTruckOfThatDock()
        {
            var npc = new NPCManager();
            npc.SpawnDeliveryTruck(1);
            npc.SpawnDeliveryTruck(0);

            npc.DespawnTruck(0);

            var truck = Assert.Single(Host.Entities.OfType<Vehicle>());
            Assert.Equal(WarehouseConfig.TruckDockPositions[1] + new Vector3(0f, -20f, 0f), truck.Position);
        }

        /// <summary>
        /// A second pallet is refused while one is carried. A fall from 5 m to 2.5 m does no harm,
        /// but a further 3.5 m fall to -1 takes 35 health and notifies the drop.
        /// </summary>
        [Fact]
        public void ForkLift_CarriesOnePalletAndADropOfOverThreeMetresHurtsIt()
        {
            var fl = new Managers().ForkLift;
            fl.SpawnForklift();
            Host.Goto(fl.ForkLift.Position);
            Host.Enter();
            var prop    = World.CreateProp(new Model("prop_boxpile_07a"), new Vector3(0f, 0f, 5f), new Vector3(), true, true);
            var pallets = NewPallets(2);

            Assert.True(fl.RegisterCarriedPallet(prop, pallets[0]));
            Assert.False(fl.RegisterCarriedPallet(prop, pallets[1]));
            prop.Position = new Vector3(0f, 0f, 2.5f);
            fl.Tick();
            Assert.Equal(100, fl.CarriedPalletHealth);
            prop.Position = new Vector3(0f, 0f, -1f);
            fl.Tick();
            Assert.Equal(65, fl.CarriedPalletHealth);
            Assert.True(Notified("Ware heruntergefallen!"));
        }
    }
}
