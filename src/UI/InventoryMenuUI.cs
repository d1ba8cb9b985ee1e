/*
 * Inventory submenu that lists stored pallets by slot, with a category filter, an occupancy line
 * and two warehouse actions. Every open and every change of the list item rebuilds all entries
 * from DataManager and WarehouseManager; only the filter index is carried across rebuilds into the
 * recreated list item. Selections are matched on item text. One action asks WarehouseManager for a
 * free slot in the filtered category and sets a task blip. The other runs the inventory check and
 * reports the result as notifications.
 */
using System.Linq;
using GTA.UI;
using NativeUI;
using Fachlagerrist.Managers;

namespace Fachlagerrist.UI
{
    /// <summary>Displays warehouse inventory with filter and storage statistics.</summary>
    public class InventoryMenuUI
    {
        private readonly DataManager _data;
        private readonly WarehouseManager _warehouse;

        /// <summary>
        /// Index 0 means no filter. Every other entry is compared exactly with a pallet's Category
        /// and passed to FindFreeSlot, so the list item's index maps directly into this list.
        /// </summary>
        private static readonly System.Collections.Generic.List<string> Categories =
            new System.Collections.Generic.List<string> { "All", "Electronics", "Food", "Construction", "Furniture", "Industrial" };

        /// <summary>
        /// Recreated on each rebuild; its Index is the only state kept between opens.
        /// </summary>
        private UIMenuListItem _categoryFilter;

        public UIMenu Menu { get; }

        public InventoryMenuUI(MenuPool pool, UIMenu parent, DataManager data, WarehouseManager warehouse)
        {
            _data      = data;
            _warehouse = warehouse;

            // This is a submenu of the warehouse root menu. It is rebuilt completely on every
            // open and on every filter change, so the counts and the list are always current.
            Menu = pool.AddSubMenu(parent, "Inventory");
            Menu.SetMenuWidthOffset(100);
            Menu.OnMenuOpen  += OnOpen;
            Menu.OnItemSelect += OnSelect;
            Menu.OnListChange += (sender, item, index) => OnOpen(sender);
        }

        private void OnOpen(UIMenu sender)
        {
            // Clearing drops the old filter item. The new one keeps its index, starting at 0
            // ("All").
            int filterIndex = _categoryFilter?.Index ?? 0;
            Menu.Clear();

            var cats = new System.Collections.Generic.List<object>(Categories.ToArray());
            _categoryFilter = new UIMenuListItem("Category", cats, filterIndex);
            Menu.AddItem(_categoryFilter);

            // Separators and the occupancy line are disabled so they cannot be selected. F0 rounds
            // OccupancyPercent to a whole number, e.g. 37.6 shows as 38%.
            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });
            Menu.AddItem(new UIMenuItem(
                $"Occupancy: {_warehouse.OccupiedSlots}/{_warehouse.TotalSlots} ({_warehouse.OccupancyPercent:F0}%)", "")
            { Enabled = false });
            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });

            var findFreeItem  = new UIMenuItem("Find free storage slot", "Shows the nearest free slot for the selected category.");
            var auditItem     = new UIMenuItem("Start inventory audit", "Compares expected stock with actual stock.");
            Menu.AddItem(findFreeItem);
            Menu.AddItem(auditItem);

            Menu.AddItem(new UIMenuItem("────────────────────", "") { Enabled = false });

            // Inventory list
            string filterCat = _categoryFilter.Index == 0 ? "" : Categories[_categoryFilter.Index];
            var filtered = _data.Inventory
                .Where(p => p.IsStored && (string.IsNullOrEmpty(filterCat) || p.Category == filterCat))
                .OrderBy(p => p.AssignedSlotId)
                .ToList();

            if (filtered.Count == 0)
            {
                Menu.AddItem(new UIMenuItem("No stored inventory", "") { Enabled = false });
            }
            else
            {
                foreach (var pallet in filtered)
                {
                    string damaged = pallet.IsDamaged ? " ~r~[DAMAGED]" : "";
                    // Rows are informational and disabled; a damaged pallet gets a red tag after
                    // its name.
                    Menu.AddItem(new UIMenuItem(
                        $"{pallet.AssignedSlotId}  {pallet.ArticleName}{damaged}",
                        $"Art. No.: {pallet.ArticleId} | Weight: {pallet.WeightKg:F0} kg | Category: {pallet.Category}")
                    { Enabled = false });
                }
            }
        }

        private void OnSelect(UIMenu sender, UIMenuItem item, int index)
        {
            // Actions are recognized by their display text, so renaming an item in OnOpen needs
            // the same change here. Selecting the filter or any other row matches neither branch.
            if (item.Text == "Find free storage slot")
            {
                // Same index-to-category mapping as the list; "All" passes an empty string.
                string cat = _categoryFilter.Index == 0 ? "" : Categories[_categoryFilter.Index];
                var free   = _warehouse.FindFreeSlot(cat);
                // A null result means no free slot. Otherwise a blip is placed on the slot and the
                // slot's allowed category is shown.
                if (free != null)
                {
                    _warehouse.SetTaskBlip(free.WorldPosition, "Free slot: " + free.SlotId);
                    Notification.Show($"~g~Free slot: ~y~{free.SlotId} ~w~({free.AllowedCategory})", false);
                }
                else
                {
                    Notification.Show("~r~No free storage slot for this category!", false);
                }
            }
            else if (item.Text == "Start inventory audit")
            {
                var discrepancies = _warehouse.RunInventoryCheck();
                if (discrepancies.Count == 0)
                {
                    Notification.Show("~g~Audit complete: No discrepancies found!", false);
                }
                else
                {
                    Notification.Show($"~r~Audit: {discrepancies.Count} discrepancy/discrepancies found!", false);
                    // Only the first three discrepancies get their own notification; e.g. five
                    // found gives one summary plus three detail notifications.
                    foreach (var d in discrepancies.Take(3))
                    {
                        Notification.Show($"~o~{d}", false);
                    }
                }
            }
        }
    }
}
