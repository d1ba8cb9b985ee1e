/*
 * Runs the mod end to end through the test host. Each test starts Main, moves the player with
 * Host.Goto, presses keys and advances time with Host.Wait and Host.Tick, then checks
 * notifications, help text, screen text, blips and entities. Private manager fields are read
 * through Field when the screen does not show the state. Tests that reach a later step of a job
 * repeat the earlier steps first: clock-in, inspection, pick-up, then storing or disposal. A
 * freshly built DataManager reads back what was saved, which is how persistence is checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Fachlagerrist.Config;
using Fachlagerrist.Managers;
using Xunit;

namespace Fachlagerrist.Tests
{
    /// <summary>One test a job, driving Main through the stand-in world as the example host does.</summary>
    public class MainJobTests : TestWorld
    {
        /// <summary>
        /// Finds the question on screen by matching its text against the configured questions, then
        /// presses the key for an answer index. A wrong answer takes the next index modulo 4, so a
        /// correct index of 3 gives 0 and the D1 key. The one-second wait separates answers, since
        /// the held-key test shows that a quick second press gives no second answer.
        /// </summary>
        private static void Answer(bool correct)
        {
            var q = WarehouseConfig.LicenseQuestions.First(x => Host.HelpText.Contains(x.Text));
            Host.Press(Keys.D1 + (correct ? q.CorrectIndex : (q.CorrectIndex + 1) % 4));
            Host.Wait(1000);
        }

        /// <summary>
        /// Reads the drawable and texture numbers of one clothing component of the player ped
        /// through native calls, so tests can compare outfits before and after a change.
        /// </summary>
        private static (int Drawable, int Texture) Clothing(int component)
        {
            var ped = Game.Player.Character;
            return (Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, ped.Handle, component),
                    Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, ped.Handle, component));
        }

        /// <summary>
        /// Loading alone must create the timeclock and exam blips and the reception props, found by
        /// a one-metre search around a fixed point.
        /// </summary>
        [Fact]
        public void Load_PutsBlipsAndReceptionInTheWorld()
        {
            StartMain();

            Assert.NotNull(BlipNamed("Timeclock"));
            Assert.NotNull(BlipNamed("Forklift License Exam"));
            Assert.Equal(2, World.GetNearbyProps(new Vector3(124.7382f, -3109.642f, 5.9625f), 1f).Length);
            Assert.True(Notified("Fachlagerrist ~w~loaded!"));
        }

        /// <summary>
        /// Seven correct answers followed by three wrong ones must pass. The licence is read back
        /// by a new DataManager, so it has to reach the save file, and the exam blip is removed
        /// once the licence exists.
        /// </summary>
        [Fact]
        public void LicenseExam_SevenOfTenPassesAndIsSaved()
        {
            StartMain();
            Host.Goto(WarehouseConfig.LicenseExamPosition);
            Host.Press(Keys.E);
            Assert.Contains("Question 1/10", Host.HelpText);

            for (int i = 0; i < 10; i++) Answer(i < 7);

            Assert.True(Notified("Forklift license passed!"));
            Assert.True(new DataManager().Save.Stats.HasForkLiftLicense);
            Assert.Null(BlipNamed("Forklift License Exam"));
        }

        /// <summary>
        /// Holding D1 for 600 ms and then pressing it again must record exactly one answer. With at
        /// most one correct answer out of ten the exam fails and its blip stays, so E starts a
        /// second exam and two start notifications are counted.
        /// </summary>
        [Fact]
        public void LicenseExam_HeldKeyAnswersOnceAndFewerThanSevenFails()
        {
            StartMain();
            Host.Goto(WarehouseConfig.LicenseExamPosition);
            Host.Press(Keys.E);

            Host.Hold(Keys.D1, 600);
            Host.Press(Keys.D1);
            Assert.Equal(1, NotifiedCount("Correct!") + NotifiedCount("Wrong!"));
            Host.Wait(1000);
            for (int i = 0; i < 9; i++) Answer(false);

            Assert.True(Notified("~r~~h~Failed!"));
            Assert.False(new DataManager().Save.Stats.HasForkLiftLicense);
            Assert.NotNull(BlipNamed("Forklift License Exam"));
            Host.Press(Keys.E);
            Assert.Equal(2, NotifiedCount("Forklift License Exam started!"));
        }

        /// <summary>
        /// Without a licence the timeclock only shows a hint, and choosing clock-in neither starts
        /// a shift nor ends one. The licence is then set straight in the loaded save data, with no
        /// exam, before clocking in. Menu entry 1 also clocks out, which ends the shift.
        /// </summary>
        [Fact]
        public void Timeclock_ClockInNeedsLicenseAndClockOutNeedsShift()
        {
            var main = StartMain();
            var job  = Field<JobManager>(main, "_job");
            Host.Goto(WarehouseConfig.TimeclockPosition);
            Host.Press(Keys.E);
            Assert.True(OnScreen("No forklift license!"));
            Host.Press(Keys.Return);
            Choose(1);
            Assert.False(job.IsShiftActive);
            Assert.False(Notified("Shift ended!"));
            Host.Press(Keys.Back);

            // Setting the flag on Main's own DataManager is what the timeclock checks, so no file
            // write is needed.
            Field<DataManager>(main, "_data").Save.Stats.HasForkLiftLicense = true;
            ClockIn();
            Assert.True(job.IsShiftActive);
            Assert.Equal(8, job.CurrentShift.PlannedHours);

            Host.Press(Keys.E);
            Choose(1);
            Assert.False(job.IsShiftActive);
            Assert.True(Notified("Shift ended!"));
        }

        /// <summary>
        /// A known torso outfit of (7, 1) is set first so the test can prove it is stored. Menu
        /// entry 2 changes components 11 and 4 to the work values, and entry 3 brings back the
        /// stored torso and component 4's earlier values.
        /// </summary>
        [Fact]
        public void WorkClothes_PutOnStoresAndTakeOffRestores()
        {
            StartMain();
            var ped = Game.Player.Character;
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, ped.Handle, 11, 7, 1, 0);
            Host.Goto(WarehouseConfig.TimeclockPosition);

            Host.Press(Keys.E);
            Choose(2);
            Assert.Equal((55, 3), Clothing(11));
            Assert.Equal((14, 0), Clothing(4));

            Host.Press(Keys.E);
            Choose(3);
            Assert.Equal((7, 1), Clothing(11));
            Assert.Equal((0, 0), Clothing(4));
            Assert.True(Notified("Work clothes removed."));
        }

        /// <summary>
        /// Clock-in must create one delivery order with at least 30 boxes, the crew, the vehicles
        /// and their blips, and exactly one blip with a route. Nine peds are expected because the
        /// player is one of them; after clock-out only the player is left.
        /// </summary>
        [Fact]
        public void ClockIn_MakesOrderBoxesCrewForkliftTrailersAndEvents()
        {
            var main  = StartMain(licensed: true);
            var job   = Field<JobManager>(main, "_job");
            var props = Field<PropSpawnManager>(main, "_props");
            ClockIn();

            Assert.Single(job.ActiveDeliveries);
            Assert.Equal(props.TotalBoxes, BoxPositions().Length);
            Assert.True(props.TotalBoxes >= 30);
            // Planned real time is 10 minutes plus 1.1 minutes for each box, so 30 boxes give 43
            // minutes.
            Assert.Equal(10f + props.TotalBoxes * 1.1f, job.CurrentShift.PlannedRealMinutes);
            Assert.NotNull(BlipNamed("Ablagezonen"));
            Assert.Equal(9, Host.Entities.OfType<Ped>().Count());
            Assert.Equal(3, Host.Entities.OfType<Vehicle>().Count());
            Assert.NotNull(BlipNamed("Forklift"));
            Assert.Single(Host.Blips, b => b.ShowRoute);
            Assert.NotNull(BlipNamed("Trailer 1"));
            Assert.NotNull(BlipNamed("Trailer 2"));
            // The event cycle was started one tick before the current game time, so the next event
            // is due 600000 ms, which is ten minutes, after that earlier tick.
            Assert.Equal(Game.GameTime - Host.TickMs + 600000,
                         Field<int>(Field<EventManager>(main, "_events"), "_nextEventTick"));
        }

        /// <summary>
        /// A random value of 0.5 makes the goods pass inspection. N cancels the result without
        /// marking the box, so "Korrekt" is absent. A second inspection confirmed with J shows the
        /// check mark.
        /// </summary>
        [Fact]
        public void Inspection_OkGoodsApproveWithJAndCancelWithN()
        {
            var main = StartMain(licensed: true);
            SetRandom(Field<PropSpawnManager>(main, "_props"), 0.5);
            ClockIn();
            Host.Goto(BoxPositions()[0]);

            Host.Press(Keys.E);
            Assert.True(Notified("Goods inspection OK!"));
            Host.Press(Keys.N);
            Assert.True(Notified("Inspection cancelled."));
            Assert.False(OnScreen("Korrekt"));

            Host.Press(Keys.E);
            Host.Press(Keys.J);
            Assert.Equal(2, NotifiedCount("Goods inspection OK!"));
            Assert.True(OnScreen("\u2713 Korrekt"));
        }

        /// <summary>
        /// A random value of 0.05 makes the delivery wrong. J must not approve it and only repeats
        /// the warning in the help text. N rejects it, which counts one discarded box and removes
        /// its prop from the box positions.
        /// </summary>
        [Fact]
        public void Inspection_WrongDeliveryOnlyRejectedWithN()
        {
            var main  = StartMain(licensed: true);
            var props = Field<PropSpawnManager>(main, "_props");
            SetRandom(props, 0.05);
            ClockIn();
            int boxes = BoxPositions().Length;
            Host.Goto(BoxPositions()[0]);

            Host.Press(Keys.E);
            Assert.True(Notified("WRONG DELIVERY detected!"));
            Host.Press(Keys.J);
            Assert.Contains("WRONG DELIVERY!", Host.HelpText);
            Host.Press(Keys.N);

            Assert.True(Notified("Wrong delivery rejected"));
            Assert.Equal(1, props.DiscardedBoxes);
            Assert.Equal(boxes - 1, BoxPositions().Length);
        }

        /// <summary>
        /// Entering the forklift replaces its own blip with a route to the box nearest the
        /// forklift. The HUD shows the fork value times 2.5 as height, so 2 gives 5.0 m and 1 gives
        /// 2.5 m. A speed of 12 is cut to 8 on the next tick.
        /// </summary>
        [Fact]
        public void Forklift_EnteringGuidesToNextBoxAndShowsForksAndClampsSpeed()
        {
            var main = StartMain(licensed: true);
            ClockIn();
            var forklift = Field<ForkLiftManager>(main, "_forklift").ForkLift;

            EnterForklift(main);
            Assert.Null(BlipNamed("Forklift"));
            var nearest = BoxPositions().OrderBy(b => b.DistanceTo(forklift.Position)).First();
            Assert.Equal(nearest, Host.Blips.Single(b => b.ShowRoute).Position);

            // The HUD is drawn before the forklift reads its forks, so it shows them a tick later.
            Host.Forks(2f);
            Host.Wait(100);
            Assert.True(OnScreen("Height:  5.0 m"));
            Host.Forks(1f);
            Host.Wait(100);
            Assert.True(OnScreen("Height:  2.5 m"));

            // The speed is set directly between ticks, so only the forklift's own clamp can bring
            // it back to 8.
            forklift.Speed = 12f;
            Host.Tick();
            Assert.Equal(8f, forklift.Speed);
        }

        /// <summary>
        /// Driving into an uninspected box leaves the forks empty and shows a hint. After that box
        /// is inspected it is attached, the cargo line appears a tick later, and the route moves to
        /// the drop zone nearest the forklift.
        /// </summary>
        [Fact]
        public void PickUp_TakesInspectedBoxAtForkTipAndHintsForUninspected()
        {
            var main     = StartMain(licensed: true);
            var forklift = Field<ForkLiftManager>(main, "_forklift");
            SetRandom(Field<PropSpawnManager>(main, "_props"), 0.5);
            ClockIn();
            var boxes = BoxPositions();

            EnterForklift(main);
            DriveToBox(boxes[1]);
            Assert.Null(forklift.AttachedPallet);
            Assert.Contains("Goods not inspected!", Host.HelpText);

            Inspect(boxes[0]);
            EnterForklift(main);
            DriveToBox(boxes[0]);
            Assert.NotNull(forklift.AttachedPallet);
            Host.Tick();
            Assert.True(OnScreen("CARGO ON FORKS"));
            var dropZone = WarehouseConfig.StorageDropZones
                .OrderBy(z => z.DistanceTo(forklift.ForkLift.Position)).First();
            Assert.Equal(dropZone, Host.Blips.Single(b => b.ShowRoute).Position);
        }

        /// <summary>
        /// Every box is stored in turn, cycling through the four drop zones with i % 4, and each
        /// stored pallet must own the slot it was assigned in the grid. The first box is also
        /// checked for the remaining-count text, a single prop at zone 0's first slot, the storage
        /// count and its inventory row. Storing the last box completes the delivery, and the next
        /// clock-in frees the slots.
        /// </summary>
        [Fact]
        public void Storing_StacksBoxTakesRackSlotAndLastBoxCompletesDelivery()
        {
            var main      = StartMain(licensed: true);
            var forklift  = Field<ForkLiftManager>(main, "_forklift");
            var warehouse = Field<WarehouseManager>(main, "_warehouse");
            SetRandom(Field<PropSpawnManager>(main, "_props"), 0.5);
            ClockIn();
            var boxes = BoxPositions();

            for (int i = 0; i < boxes.Length; i++)
            {
                Inspect(boxes[i]);
                EnterForklift(main);
                DriveToBox(boxes[i]);
                var pallet = forklift.AttachedPallet;
                // Box 0 goes to zone 0, which is why the first slot of zone 0 holds exactly one
                // prop afterwards.
                Host.Goto(WarehouseConfig.StorageDropZones[i % 4]);
                Host.Tick();
                Assert.Equal(pallet.PalletId, warehouse.SlotGrid[pallet.AssignedSlotId].OccupiedByPalletId);
                if (i == 0)
                {
                    Assert.True(Notified($"Stored! ~w~~y~{boxes.Length - 1}~w~ box(es) remaining."));
                    var slot = WarehouseConfig.StorageSlotsByZone[0][0];
                    Assert.Single(World.GetNearbyProps(slot, 0.5f));
                    Host.Tick();
                    Assert.True(OnScreen("Storage: 1/144"));
                    OpenSubMenu(3);
                    Assert.True(OnScreen($"{pallet.AssignedSlotId}  {pallet.ArticleName}"));
                    // F6 closes the inventory menu so the next round's key presses reach the job
                    // and not the menu.
                    Host.Press(Keys.F6);
                }
                // A two-second pause between boxes; the damage test waits the same way between
                // collisions.
                Host.Wait(2000);
            }

            Assert.True(Notified("Delivery complete! All boxes stored!"));
            Assert.True(Field<JobManager>(main, "_job").ActiveDeliveries[0].IsComplete);
            Assert.Equal(boxes.Length, warehouse.OccupiedSlots);

            // The next shift's delivery replaces the inventory and frees the old pallets' slots.
            Host.Leave();
            Host.Goto(WarehouseConfig.TimeclockPosition);
            Host.Press(Keys.E);
            Choose(1);
            ClockIn();
            Assert.Equal(0, warehouse.OccupiedSlots);
        }

        /// <summary>
        /// Each counted collision of strength 6 costs 25 health. A second bump right after the
        /// first and a bump of 3 leave health at 75. Three more counted bumps, two seconds apart,
        /// take 75 to 50, 25 and 0, which destroys the pallet.
        /// </summary>
        [Fact]
        public void CargoDamage_CollisionsDestroyPalletWhichIsDisposed()
        {
            var main     = StartMain(licensed: true);
            var forklift = Field<ForkLiftManager>(main, "_forklift");
            var props    = Field<PropSpawnManager>(main, "_props");
            SetRandom(props, 0.5);
            ClockIn();
            var box = BoxPositions()[0];
            Inspect(box);
            EnterForklift(main);
            DriveToBox(box);
            var pallet = forklift.AttachedPallet;

            Host.Bump(6f);
            Host.Tick();
            Assert.Equal(75, forklift.CarriedPalletHealth);
            Host.Bump(6f);
            Host.Tick();
            Host.Wait(2000);
            Host.Bump(3f);
            Host.Tick();
            Assert.Equal(75, forklift.CarriedPalletHealth);
            for (int i = 0; i < 3; i++)
            {
                Host.Bump(6f);
                Host.Tick();
                Host.Wait(2000);
            }

            Assert.True(Notified("Ware zerstört!"));
            Assert.True(pallet.IsDamaged);
            // A destroyed pallet stays on the forks and every route points to the disposal zone.
            // Only driving there disposes of it and counts it as discarded.
            Assert.Same(pallet, forklift.AttachedPallet);
            Assert.All(Host.Blips.Where(b => b.ShowRoute),
                       b => Assert.Equal(WarehouseConfig.DisposalZonePosition, b.Position));
            Host.Goto(WarehouseConfig.DisposalZonePosition);
            Host.Tick();
            Assert.True(Notified("Damaged goods disposed."));
            Assert.Equal(1, props.DiscardedBoxes);
            Assert.Null(BlipNamed("Disposal Zone"));

            var next = BoxPositions()[0];
            Host.Wait(2000);
            Inspect(next);
            EnterForklift(main);
            DriveToBox(next);
            Host.Tick();
            // The disposed box counts toward progress, so after the next pick-up the help text
            // shows TotalBoxes - 1 of TotalBoxes remaining.
            Assert.Contains($"~y~{props.TotalBoxes - 1}~w~ of ~w~{props.TotalBoxes}~w~ boxes remaining", Host.HelpText);
        }

        /// <summary>
        /// The shift panel, the open order with its dock numbered from 1 and the storage count show
        /// as soon as the shift starts. The forklift panel appears only after entering it.
        /// </summary>
        [Fact]
        public void Hud_ShowsShiftOrdersStorageAndForkliftWhileDriving()
        {
            var main = StartMain(licensed: true);
            ClockIn();
            var order = Field<JobManager>(main, "_job").ActiveDeliveries[0];

            Assert.True(OnScreen("LOS SANTOS LOGISTICS CENTER"));
            Assert.True(OnScreen("OPEN ORDERS"));
            Assert.True(OnScreen($"Del. {order.OrderId} Dock{order.DockIndex + 1}"));
            Assert.True(OnScreen("Storage: 0/144 (0%)"));
            Assert.False(OnScreen("FORKLIFT"));

            EnterForklift(main);
            Assert.True(OnScreen("FORKLIFT"));
        }

        /// <summary>
        /// Clock-in puts on the work clothes by itself. Moving the start back 10 minutes against a
        /// 10-minute plan makes the shift-time notice appear exactly once. Clock-out must then pay,
        /// save the stats and the shift, show the summary and grade, remove crew and vehicles, and
        /// restore the original torso.
        /// </summary>
        [Fact]
        public void ClockOut_PaysSavesSummarisesAndClearsTheShift()
        {
            var main = StartMain(licensed: true);
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character.Handle, 11, 7, 1, 0);
            ClockIn();
            Assert.Equal((55, 3), Clothing(11));
            var shift = Field<JobManager>(main, "_job").CurrentShift;
            shift.StartTime          = DateTime.Now.AddMinutes(-10);
            shift.PlannedRealMinutes = 10f;
            Host.Wait(1000);
            Assert.Equal(1, NotifiedCount("Shift time reached!"));

            Host.Press(Keys.E);
            Choose(1);

            // 10 minutes are 2 shift hours at 16.50, plus 50 for an error-free shift.
            Assert.Equal(83, Game.Player.Money);
            // The money paid and the TotalEarned value saved to disk must agree on the same 83.
            var saved = new DataManager().Save;
            Assert.Equal(83f, saved.Stats.TotalEarned, 1);
            Assert.Equal(1, saved.Stats.TotalShifts);
            Assert.Single(saved.Shifts);
            Assert.True(Notified("SHIFT COMPLETE"));
            Assert.True(Notified("D – Needs improvement"));
            Assert.Single(Host.Entities.OfType<Ped>());
            Assert.Empty(Host.Entities.OfType<Vehicle>());
            Assert.Equal((7, 1), Clothing(11));
        }

        /// <summary>
        /// F6 opens the main menu with its five entries and closes it again, which empties the
        /// screen text. The office opens the same menu. Shift, order detail and payslip pages are
        /// checked in turn.
        /// </summary>
        [Fact]
        public void MainMenu_OpensByF6OrOfficeWithShiftOrdersAndPayslip()
        {
            var main = StartMain(licensed: true);
            Host.Press(Keys.F6);
            Assert.True(OnScreen("> Shift"));
            Assert.True(new[] { "Orders", "Picklist", "Inventory", "Payslip" }.All(OnScreen));
            Host.Press(Keys.F6);
            Assert.Empty(Host.ScreenText);

            ClockIn();
            var order = Field<JobManager>(main, "_job").ActiveDeliveries[0];
            Host.Goto(WarehouseConfig.OfficePosition);
            Host.Press(Keys.E);
            Choose(0);
            Assert.True(OnScreen("Earnings: ~g~$0.00"));
            Host.Press(Keys.Back);

            Choose(1);
            Choose(1);
            // Picking an order places a blip named after its dock number, counted from 1, at that
            // dock's configured position.
            var dock = BlipNamed($"Delivery – Dock {order.DockIndex + 1}");
            Assert.Equal(WarehouseConfig.TruckDockPositions[order.DockIndex], dock.Position);
            Host.Press(Keys.Back);

            Choose(4);
            Assert.True(OnScreen("Base pay: $0.00"));
            Assert.True(OnScreen("Total shifts: 0"));
        }

        /// <summary>
        /// Two stored pallets become one pick list. Completing it before every item is picked is
        /// refused. Picking the rows at 2 and 3 frees both slots, and completing then adds a bonus
        /// of 30, places the shipping bay blip and returns to the main menu.
        /// </summary>
        [Fact]
        public void PicklistMenu_PickFreesSlotAndCompletesOnlyWhenAllPicked()
        {
            var main      = StartMain(licensed: true);
            var job       = Field<JobManager>(main, "_job");
            var warehouse = Field<WarehouseManager>(main, "_warehouse");
            ClockIn();
            StorePallets(Field<DataManager>(main, "_data"), warehouse, 2);
            job.GeneratePickList(true);
            var list = job.ActivePickLists[0];

            OpenSubMenu(2);
            Choose(6);
            Assert.True(Notified("Not all items have been picked!"));
            Host.Press(Keys.F6);
            foreach (int index in new[] { 2, 3 })
            {
                OpenSubMenu(2);
                Choose(index);
                Host.Press(Keys.F6);
            }
            Assert.All(list.Items, i => Assert.False(warehouse.SlotGrid[i.SlotId].IsOccupied));

            OpenSubMenu(2);
            Choose(6);
            Assert.True(list.IsComplete);
            Assert.Equal(30f, job.CurrentShift.TotalBonuses);
            Assert.Equal(WarehouseConfig.ShippingBay, BlipNamed("Shipping Bay").Position);
            Assert.True(OnScreen("> Shift"));
        }

        /// <summary>
        /// Two stored pallets of 144 slots show as 1%. Right switches the list to the first
        /// category, Electronics, hiding the Food row, and the free-slot entry follows that filter.
        /// The audit finds nothing until one pallet's slot is freed behind its back, which yields
        /// one discrepancy.
        /// </summary>
        [Fact]
        public void InventoryMenu_ShowsOccupancyFindsFreeSlotsAndAudits()
        {
            var main      = StartMain(licensed: true);
            var data      = Field<DataManager>(main, "_data");
            var warehouse = Field<WarehouseManager>(main, "_warehouse");
            ClockIn();
            data.Inventory[0].Category = "Electronics";
            data.Inventory[1].Category = "Food";
            StorePallets(data, warehouse, 2);
            string electronicsRow = $"{data.Inventory[0].AssignedSlotId}  {data.Inventory[0].ArticleName}";
            string foodRow        = $"{data.Inventory[1].AssignedSlotId}  {data.Inventory[1].ArticleName}";

            OpenSubMenu(3);
            Assert.True(OnScreen("Occupancy: 2/144 (1%)"));
            Assert.True(OnScreen(electronicsRow) && OnScreen(foodRow));
            Choose(4);
            Assert.NotNull(BlipNamed($"Free slot: {warehouse.FindFreeSlot("").SlotId}"));
            Host.Press(Keys.F6);
            OpenSubMenu(3);
            Host.Press(Keys.Right);
            Assert.True(OnScreen(electronicsRow) && !OnScreen(foodRow));
            Choose(4);
            Assert.NotNull(BlipNamed($"Free slot: {warehouse.FindFreeSlot("Electronics").SlotId}"));

            Host.Press(Keys.Down);
            Host.Press(Keys.Return);
            Assert.True(Notified("Audit complete: No discrepancies found!"));
            warehouse.FreeSlot(data.Inventory[0].AssignedSlotId);
            Host.Press(Keys.Return);
            Assert.True(Notified("Audit: 1 discrepancy/discrepancies found!"));
        }

        /// <summary>
        /// Five minutes of game time must write the deleted save file again. Aborting during a
        /// second shift must leave only the player and no blips. A fresh Main must then load the
        /// licence and the single finished shift, dated today.
        /// </summary>
        [Fact]
        public void Saving_AutosavesUnloadCleansUpAndNewMainLoadsBack()
        {
            var main = StartMain(licensed: true);
            File.Delete(Path.Combine(SaveDir, "SaveData.json"));
            Host.Wait(300000);
            Assert.True(File.Exists(Path.Combine(SaveDir, "SaveData.json")));

            ClockIn();
            Host.Press(Keys.E);
            Choose(1);
            ClockIn();
            // Abort is reached while a shift is active, so the cleanup must remove that shift's
            // crew, vehicles and blips as well.
            Host.Abort();
            Assert.Single(Host.Entities);
            Assert.Empty(Host.Blips);

            Host.Reset();
            StartMain();
            Assert.Null(BlipNamed("Forklift License Exam"));
            OpenSubMenu(4);
            Assert.True(OnScreen("Total shifts: 1"));
            Assert.True(OnScreen($"{DateTime.Now:dd.MM.yy}"));
        }
    }
}
