/*
 * Picklist submenu for the first unfinished pick list of the shift, showing its items with pick
 * status and two actions. OnOpen stores that list in a field, and OnSelect works on the stored
 * list. Navigation sets a blip at the slot of the first unpicked item. Completion hands the list
 * to JobManager once all items are picked. Selecting an item row marks it picked, frees its slot
 * in WarehouseManager and clears the pallet's slot in the inventory.
 */
using System.Linq;
using GTA.UI;
using NativeUI;
using Fachlagerrist.Core;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>Shows the current picklist with communication instructions.</summary>
    public class PickListMenuUI
    {
        private readonly JobManager _job;
        private readonly WarehouseManager _warehouse;
        private readonly DataManager _data;
        private readonly ForkLiftManager _forklift;
        /// <summary>
        /// Set on each open and kept until the next one. It is null when no unfinished list exists,
        /// and then selections are ignored.
        /// </summary>
        private PickList _currentList;

        public UIMenu Menu { get; }

        public PickListMenuUI(MenuPool pool, UIMenu parent, JobManager job,
            WarehouseManager warehouse, DataManager data, ForkLiftManager forklift)
        {
            _job       = job;
            _warehouse = warehouse;
            _data      = data;
            _forklift  = forklift;

            Menu = pool.AddSubMenu(parent, "Picklist");
            Menu.SetMenuWidthOffset(100);
            Menu.OnMenuOpen  += OnOpen;
            Menu.OnItemSelect += OnSelect;
        }

        private void OnOpen(UIMenu sender)
        {
            Menu.Clear();

            // Only the first unfinished list is shown, even when several are active.
            _currentList = _job.ActivePickLists.FirstOrDefault(l => !l.IsComplete);

            if (_currentList == null)
            {
                Menu.AddItem(new UIMenuItem("No active picklist", "~g~All picklists completed.") { Enabled = false });
                return;
            }

            // Header
            string header = _currentList.CustomerName + " – " + _currentList.ListId;
            if (_currentList.IsExpress)
            {
                header += " ~y~[EXPRESS]";
            }
            // The header and separator take rows 0 and 1, which is the offset OnSelect uses to map
            // a row back to an item.
            Menu.AddItem(new UIMenuItem(header,
                $"Progress: {_currentList.PickedItems}/{_currentList.TotalItems} | " +
                $"Deadline: {_currentList.Deadline:HH:mm}") { Enabled = false });
            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });

            // Items
            foreach (var item in _currentList.Items)
            {
                string prefix = item.IsPicked ? "~g~✓" : "~w~○";
                var menuItem = new UIMenuItem(
                    $"{prefix} {item.ArticleName} ×{item.Quantity}",
                    $"~w~Slot: ~y~{item.SlotId} ~w~| Category: {item.Category}");
                if (item.IsPicked)
                {
                    menuItem.SetRightBadge(UIMenuItem.BadgeStyle.Tick);
                }
                Menu.AddItem(menuItem);
            }

            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem("Navigate to next item", "Shows the next item to pick on the map."));
            Menu.AddItem(new UIMenuItem("Complete picklist", "All items have been picked and brought to the shipping area."));
        }

        private void OnSelect(UIMenu sender, UIMenuItem item, int index)
        {
            if (_currentList == null)
            {
                return;
            }

            // Actions are matched by their text. Item rows begin with a status mark, so they fall
            // through to the last branch.
            string selectedText = item.Text.Trim();

            if (selectedText == "Navigate to next item")
            {
                var next = _currentList.Items.FirstOrDefault(i => !i.IsPicked);
                // Nothing is shown if every item is picked or the slot id is not in SlotGrid.
                if (next != null && _warehouse.SlotGrid.TryGetValue(next.SlotId, out var storageSlot))
                {
                    _warehouse.SetTaskBlip(storageSlot.WorldPosition, "Pick: " + next.ArticleName);
                    Notification.Show($"~b~Navigating to ~w~{next.ArticleName} ~b~in slot ~y~{next.SlotId}", false);
                }
            }
            else if (selectedText == "Complete picklist")
            {
                // e.g. 3 of 4 picked blocks completion with a notice and leaves the list open.
                if (_currentList.PickedItems < _currentList.TotalItems)
                {
                    Notification.Show("~r~Not all items have been picked!", false);
                    return;
                }
                _job.CompletePickList(_currentList.ListId);
                // After completion the blip moves to the shipping bay and the menu returns to its
                // parent.
                _warehouse.SetTaskBlip(Config.WarehouseConfig.ShippingBay, "Shipping Bay");
                Menu.GoBack();
            }
            else
            {
                // Mark the selected item as picked
                var pickItem = _currentList.Items.ElementAtOrDefault(index - 2);
                // Items already picked are skipped so a slot is not freed twice.
                if (pickItem != null && !pickItem.IsPicked)
                {
                    pickItem.IsPicked = true;
                    _warehouse.FreeSlot(pickItem.SlotId);

                    // Remove pallet from inventory
                    var pallet = _data.Inventory.Find(p => p.PalletId == pickItem.PalletId);
                    if (pallet != null)
                    {
                        // The pallet stays in the inventory list; only its slot assignment is
                        // cleared.
                        pallet.AssignedSlotId = null;
                    }

                    // The badge is set on the existing row. Its text keeps the open-circle mark
                    // until the menu is rebuilt on the next open.
                    item.SetRightBadge(UIMenuItem.BadgeStyle.Tick);
                    Notification.Show($"~g~{pickItem.ArticleName} picked from {pickItem.SlotId}", false);
                }
            }
        }
    }
}
