/*
 * Orders submenu that lists unfinished work of the current shift in up to three sections: goods
 * receiving, picking and shipping. A section is added only when it has open entries. The list is
 * rebuilt from JobManager on every open, and without an active shift it shows a single disabled
 * notice instead. Any selection places a task blip at the dock of the first open delivery, looked
 * up in the configured dock positions, whichever row was chosen.
 */
using System.Linq;
using GTA.UI;
using NativeUI;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>Overview of all open orders with Stream filter.</summary>
    public class OrderListMenuUI
    {
        private readonly JobManager _job;
        private readonly WarehouseManager _warehouse;

        public UIMenu Menu { get; }

        public OrderListMenuUI(MenuPool pool, UIMenu parent, JobManager job, WarehouseManager warehouse)
        {
            _job       = job;
            _warehouse = warehouse;

            Menu = pool.AddSubMenu(parent, "Orders");
            Menu.SetMenuWidthOffset(80);
            Menu.OnMenuOpen += OnOpen;
            Menu.OnItemSelect += OnSelect;
        }

        private void OnOpen(UIMenu sender)
        {
            // Clearing first keeps entries from a previous open from piling up.
            Menu.Clear();

            if (!_job.IsShiftActive)
            {
                Menu.AddItem(new UIMenuItem("No active shift", "~r~Please clock in first.") { Enabled = false });
                // Returning here leaves only the notice, so the empty-orders check below is
                // reached only during a shift.
                return;
            }

            // Goods receiving
            var openDeliveries = _job.ActiveDeliveries.Where(d => !d.IsComplete).ToList();
            if (openDeliveries.Count > 0)
            {
                Menu.AddItem(new UIMenuItem("── GOODS RECEIVING ──", "") { Enabled = false });
                foreach (var d in openDeliveries)
                {
                    // DockIndex is zero-based and shown one-based, e.g. index 0 reads "Dock 1". A
                    // delivery with HasWrongDelivery set gets a red warning in its description.
                    var item = new UIMenuItem(
                        $"[{d.OrderId}] {d.SupplierName} – Dock {d.DockIndex + 1}",
                        $"~w~{d.TotalPallets} pallets | Unloaded: {d.UnloadedPallets}/{d.TotalPallets}" +
                        (d.HasWrongDelivery ? " ~r~⚠ WRONG DELIVERY" : ""));
                    item.SetRightBadge(UIMenuItem.BadgeStyle.Tick);
                    Menu.AddItem(item);
                }
            }

            // Picking
            var openPicks = _job.ActivePickLists.Where(p => !p.IsComplete).ToList();
            if (openPicks.Count > 0)
            {
                Menu.AddItem(new UIMenuItem("── PICKING ──", "") { Enabled = false });
                foreach (var p in openPicks)
                {
                    // Express lists get a yellow tag, and the deadline is formatted as 24-hour
                    // HH:mm.
                    string express = p.IsExpress ? " ~y~[EXPRESS]" : "";
                    var item = new UIMenuItem(
                        $"[{p.ListId}]{express} {p.CustomerName}",
                        $"~w~{p.PickedItems}/{p.TotalItems} items | Deadline: {p.Deadline:HH:mm}");
                    Menu.AddItem(item);
                }
            }

            // Shipping
            var openShipments = _job.ActiveShipments.Where(s => !s.IsComplete).ToList();
            if (openShipments.Count > 0)
            {
                Menu.AddItem(new UIMenuItem("── SHIPPING ──", "") { Enabled = false });
                foreach (var s in openShipments)
                {
                    var item = new UIMenuItem(
                        $"[{s.OrderId}] {s.RecipientName} → {s.Destination}",
                        $"~w~Dock {s.DockIndex + 1} | Departure: {s.DepartureTime:HH:mm}" +
                        " | Done: " + (s.IsComplete ? "~g~YES" : "~r~NO"));
                    Menu.AddItem(item);
                }
            }

            // Size counts the items added above, so zero means all three sections were empty.
            if (Menu.Size == 0)
            {
                Menu.AddItem(new UIMenuItem("No open orders", "~g~All orders completed!") { Enabled = false });
            }
        }

        private void OnSelect(UIMenu sender, UIMenuItem item, int index)
        {
            // Set blip to the first open delivery order
            var delivery = _job.ActiveDeliveries.FirstOrDefault(d => !d.IsComplete);
            if (delivery != null)
            {
                var dockPos = Config.WarehouseConfig.TruckDockPositions[delivery.DockIndex];
                _warehouse.SetTaskBlip(dockPos, $"Delivery – Dock {delivery.DockIndex + 1}");
            }
        }
    }
}
