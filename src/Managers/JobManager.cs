/*
 * Runs the warehouse shift lifecycle and the orders worked during it. StartShift creates a
 * ShiftData, sets ClockedIn and generates a first delivery. Tick posts a one-time clock-out notice
 * and expires overdue express pick lists with a deduction. EndShift settles pay through the
 * economy manager, clears every order list and spawned prop, and returns to Idle. A new delivery
 * replaces the shared inventory held by DataManager, freeing the old rack slots and spawning box
 * props. Pick lists and shipping orders are built only from inventory pallets marked as stored.
 * The Complete methods set order flags and raise shift counters. HudManager reads the four public
 * lists to draw its open-orders panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using NativeUI;
using Fachlagerrist;
using Fachlagerrist.Core;
using Fachlagerrist.Config;

namespace Fachlagerrist.Managers
{
    public class JobManager
    {
        private readonly DataManager _data;
        private readonly WarehouseManager _warehouse;
        private readonly EconomyManager _economy;
        private readonly NPCManager _npc;
        private readonly PropSpawnManager _props;

        public JobState State { get; private set; }
        public ShiftData CurrentShift { get; private set; }
        /// <summary>
        /// The shift counts as active in either ClockedIn or TaskActive; StartShift, EndShift and
        /// Tick all use this guard.
        /// </summary>
        public bool IsShiftActive => State == JobState.ClockedIn || State == JobState.TaskActive;
        public object ActiveTask { get; private set; }

        private readonly Random _rng = new Random();
        /// <summary>
        /// Holds the shift already notified, compared by reference, so each new ShiftData gets
        /// exactly one notice.
        /// </summary>
        private ShiftData _shiftTimeNoticeFor;

        public List<DeliveryOrder> ActiveDeliveries  { get; } = new List<DeliveryOrder>();
        public List<PickList>      ActivePickLists   { get; } = new List<PickList>();
        public List<ShippingOrder> ActiveShipments   { get; } = new List<ShippingOrder>();
        public List<RandomEvent>   PendingEvents     { get; } = new List<RandomEvent>();

        public JobManager(DataManager data, WarehouseManager warehouse, EconomyManager economy, NPCManager npc, PropSpawnManager props)
        {
            _data = data; _warehouse = warehouse; _economy = economy; _npc = npc; _props = props;
        }

        // ─── Shift Control ────────────────────────────────────────────────────

        public void StartShift(int hours)
        {
            // A second start during an active shift is ignored.
            if (IsShiftActive) return;
            // PlannedRealMinutes is not set here. GenerateDeliveryOrder fills it in, which works
            // only because CurrentShift is assigned before that call.
            CurrentShift = new ShiftData
            {
                StartTime    = DateTime.Now,
                PlannedHours = hours,
                HourlyWage   = WarehouseConfig.HourlyWage
            };
            CurrentShift.AddLog($"Shift started ({hours}h). Hourly wage: ${CurrentShift.HourlyWage:F2}");
            State = JobState.ClockedIn;
            GenerateInitialOrders();
        }

        private void GenerateInitialOrders()
        {
            GenerateDeliveryOrder();
        }

        public void EndShift()
        {
            if (!IsShiftActive || CurrentShift == null) return;
            // Pay is settled before the lists are cleared and before CurrentShift is dropped.
            _economy.FinalizeShift(CurrentShift);
            CurrentShift.AddLog("Shift ended.");
            State = JobState.Idle;
            ActiveDeliveries.Clear();
            ActivePickLists.Clear();
            ActiveShipments.Clear();
            PendingEvents.Clear();
            _props.CleanUp();
            ActiveTask = null;
            _warehouse.ClearTaskBlip();
            // NetPay is read here, before CurrentShift is set to null on the next line.
            Notification.Show($"~g~Shift ended! ~w~Earnings: ~y~${CurrentShift.NetPay:F2}");
            CurrentShift = null;
        }

        public void Tick()
        {
            if (!IsShiftActive || CurrentShift == null) return;

            var elapsed = DateTime.Now - CurrentShift.StartTime;
            // This notice is shown once a shift when time is reached; the shift is not ended
            // automatically.
            if (CurrentShift.PlannedRealMinutes > 0 && elapsed.TotalMinutes >= CurrentShift.PlannedRealMinutes
                && _shiftTimeNoticeFor != CurrentShift)
            {
                _shiftTimeNoticeFor = CurrentShift;
                Notification.Show("~y~Shift time reached! Please clock out.");
            }

            // Watch express deadlines
            foreach (var list in ActivePickLists.Where(p => !p.IsComplete))
            {
                // Marking the list complete stops it from matching the filter again, so the
                // deduction is charged once per list. Only IsComplete changes, not the list
                // itself, so the lazy Where enumeration is not disturbed.
                if (list.IsExpress && DateTime.Now > list.Deadline && CurrentShift != null)
                {
                    _economy.ApplyDeduction(CurrentShift, DeductionType.MissedDeadline);
                    list.IsComplete = true;
                    Notification.Show("~r~Express order expired! Deadline missed.");
                }
            }
        }

        // ─── Order Generation ─────────────────────────────────────────────────

        public void GenerateDeliveryOrder()
        {
            var categories = new[] { "Electronics", "Food", "Construction", "Furniture", "Industrial" };
            var suppliers  = new[] { "DHL Freight", "DB Schenker", "Kühne+Nagel", "Dachser", "Hellmann" };
            var cat = categories[_rng.Next(categories.Length)];

            var order = new DeliveryOrder
            {
                SupplierName    = suppliers[_rng.Next(suppliers.Length)],
                DockIndex       = _rng.Next(WarehouseConfig.TruckDockPositions.Length),
                ExpectedArrival = DateTime.Now.AddMinutes(_rng.Next(2, 8))
            };

            // Generate 30–55 full goods pallets
            int palletCount = _rng.Next(30, 56);
            for (int i = 0; i < palletCount; i++)
            {
                var catName = categories[_rng.Next(categories.Length)];
                // A category name missing from GoodsCategories is skipped, so the order can end up
                // with fewer pallets than palletCount.
                if (!WarehouseConfig.GoodsCategories.TryGetValue(catName, out var catInfo)) continue;
                // Weight is uniform between 20% and 100% of the category maximum. With MaxWeightKg
                // 1000, that gives 200 to just under 1000 kg.
                float weight = (float)(_rng.NextDouble() * catInfo.MaxWeightKg * 0.8 + catInfo.MaxWeightKg * 0.2);

                // First three letters in upper case plus a number from 1000 to 9998, for example
                // "ELE-4821". Numbers can repeat across pallets.
                string artNo = $"{catName.Substring(0,3).ToUpper()}-{_rng.Next(1000,9999)}";
                string[] items = catName switch
                {
                    "Electronics"  => new[] { "TV 55\"", "Printer A3", "Laptop Pro", "Monitor 27\"", "Tablet 10\"" },
                    "Food"         => new[] { "Frozen Pizza", "Apple Juice 12pk", "Coffee 5kg", "Flour 25kg", "Oil 10L" },
                    "Construction" => new[] { "Cement 40kg", "Roof Tiles", "Steel Beam", "Insulation Panels", "Flooring" },
                    "Furniture"    => new[] { "Office Chair", "Desk", "Shelf 2m", "Refrigerator", "Washing Machine" },
                    "Industrial"   => new[] { "Hydraulic Pump", "Electric Motor", "Compressor", "Welder", "Gearbox" },
                    _              => new[] { "Unknown Goods" }
                };
                string articleName = items[_rng.Next(items.Length)];

                var p = Pallet.Create(artNo, articleName, catName, weight, order.OrderId);
                order.Pallets.Add(p);
            }

            // Possibly add a wrong delivery (10%)
            if (_rng.NextDouble() < 0.10) order.HasWrongDelivery = true;

            ActiveDeliveries.Add(order);
            // Inventory is replaced with the new delivery, so pallets from an earlier order are no
            // longer tracked after this, and their rack slots are freed.
            foreach (var old in _data.Inventory.Where(p => p.AssignedSlotId != null))
                _warehouse.FreeSlot(old.AssignedSlotId);
            // Old pallets are cleared only after their slots are freed, since FreeSlot needs their
            // slot ids.
            _data.Inventory.Clear();
            _data.Inventory.AddRange(order.Pallets);
            // Props are spawned for the new inventory, and TotalBoxes is read right after.
            _props.SpawnBoxes(_data.Inventory);

            // Adjust planned real minutes now the delivery size is known
            if (CurrentShift != null)
            {
                int packages = _props.TotalBoxes;
                // Planned time is recomputed from the spawned box count on each delivery. For
                // example, 40 boxes gives 10 + 44 = 54 minutes.
                CurrentShift.PlannedRealMinutes = 10f + packages * 1.1f;
            }

            Notification.Show($"~b~Delivery from ~w~{order.SupplierName}: ~y~{order.Pallets.Count} boxes~w~ – inspect and store.");
        }

        public void GeneratePickList(bool express)
        {
            var stored = _data.Inventory.Where(p => p.IsStored).ToList();
            // At least two stored pallets are needed; otherwise no list is created.
            if (stored.Count < 2) return;

            var customers = new[] { "MediaMarkt LS", "Bauhaus LS", "IKEA LS", "Amazon LS", "Otto LS" };
            var list = new PickList
            {
                CustomerName = customers[_rng.Next(customers.Length)],
                IsExpress    = express,
                Deadline     = express ? DateTime.Now.AddMinutes(10) : DateTime.Now.AddHours(2)
            };

            // Next(2,5) gives 2 to 4 items, capped by the stored count. Pallets are drawn with
            // replacement, so one pallet can appear twice.
            int numItems = Math.Min(_rng.Next(2, 5), stored.Count);
            for (int i = 0; i < numItems; i++)
            {
                var pallet = stored[_rng.Next(stored.Count)];
                list.Items.Add(new PickItem
                {
                    ArticleId   = pallet.ArticleId,
                    ArticleName = pallet.ArticleName,
                    Category    = pallet.Category,
                    Quantity    = 1,
                    SlotId      = pallet.AssignedSlotId,
                    PalletId    = pallet.PalletId
                });
            }
            ActivePickLists.Add(list);

            if (express)
                Notification.Show($"~y~[EXPRESS] ~w~Picklist {list.ListId} – Deadline: 10 min!");
            else
                Notification.Show($"~b~New picklist: ~w~{list.CustomerName} – {list.Items.Count} items");
        }

        public void GenerateShippingOrder()
        {
            // Takes the first three stored pallets in inventory order, not a random selection.
            var stored = _data.Inventory.Where(p => p.IsStored).Take(3).ToList();
            if (stored.Count == 0) return;

            var sampleRecipients = new[] { "BMW München", "Siemens AG", "Bosch Stuttgart", "VW Wolfsburg", "Thyssen AG" };
            var destinations     = new[] { "München", "Frankfurt", "Hamburg", "Berlin", "Stuttgart" };
            // One shared index keeps each recipient paired with its own destination.
            int idx = _rng.Next(sampleRecipients.Length);

            var shipping = new ShippingOrder
            {
                RecipientName = sampleRecipients[idx],
                Destination   = destinations[idx],
                DockIndex     = _rng.Next(WarehouseConfig.TruckDockPositions.Length),
                DepartureTime = DateTime.Now.AddHours(1),
                PalletIds     = stored.Select(p => p.PalletId).ToList()
            };
            ActiveShipments.Add(shipping);
            Notification.Show($"~b~Shipping order: ~w~{shipping.RecipientName} → {shipping.Destination} – Dock {shipping.DockIndex + 1}");
        }

        // ─── Mark Complete ────────────────────────────────────────────────────

        public void CompleteDelivery(string orderId)
        {
            // The first order with a matching id is used. An unknown id, or no current shift,
            // changes nothing.
            var order = ActiveDeliveries.FirstOrDefault(o => o.OrderId == orderId);
            if (order == null || CurrentShift == null) return;
            order.IsUnloaded = true;
            order.IsChecked  = true;
            CurrentShift.DeliveriesHandled++;
            Notification.Show("~g~Delivery complete! All boxes stored!");
        }

        public void CompletePickList(string listId)
        {
            var list = ActivePickLists.FirstOrDefault(l => l.ListId == listId);
            if (list == null || CurrentShift == null) return;
            // Once complete, the list drops out of Tick's deadline check. An express list also
            // earns a bonus.
            list.IsComplete = true;
            CurrentShift.PickListsDone++;
            if (list.IsExpress) _economy.ApplyBonus(CurrentShift, BonusType.ExpressComplete);
            Notification.Show($"~g~Picklist {listId} completed!");
        }

        public void CompleteShipment(string orderId)
        {
            var ship = ActiveShipments.FirstOrDefault(s => s.OrderId == orderId);
            if (ship == null || CurrentShift == null) return;
            ship.TruckLoaded = true;
            ship.ControlDone = true;
            ship.PalletsReady = true;
            // All three shipment flags are set together, and one shipment is counted.
            CurrentShift.ShipmentsLoaded++;
            Notification.Show($"~g~Shipment {orderId} completed!");
        }

        public void AddRandomEventTask(RandomEvent ev)
        {
            // Events are added without a duplicate check; the HUD counts only those not yet
            // resolved.
            PendingEvents.Add(ev);
        }
    }
}
