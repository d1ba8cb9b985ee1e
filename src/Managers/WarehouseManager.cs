using System;
using System.Collections.Generic;
using System.Linq;
using Fachlagerrist.Core;
using Fachlagerrist.Config;
using GTA;
using GTA.Math;
using GTA.Native;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Manages the physical warehouse: rack slots, placement logic, and inventory validation.
    /// Implements a grid-based rackslot system (6 aisles × 6 bays × 4 levels = 144 slots).
    /// </summary>
    public class WarehouseManager
    {
        /// <summary>All slots indexed by SlotId for fast lookup.</summary>
        public Dictionary<string, StorageSlot> SlotGrid { get; } = new Dictionary<string, StorageSlot>();

        private readonly DataManager _data;
        private Blip _activeTaskBlip;

        public WarehouseManager(DataManager data)
        {
            _data = data;
            InitSlotGrid();
        }

        // ──────────────────────────────────────────────────────────────
        // Slot Grid Initialization
        // ──────────────────────────────────────────────────────────────

        private void InitSlotGrid()
        {
            // Restore occupancy from persisted slots
            var persisted = _data.Slots.ToDictionary(s => s.SlotId);

            // Aisle index doubles as the letter in the slot id (0 = A), so the six categories map
            // to aisles A to E and aisle F gets an empty category, which every placement check
            // treats as accepting any goods.
            for (int aisle = 0; aisle < WarehouseConfig.RackAisles; aisle++)
            {
                string category = aisle switch
                {
                    0 => "Electronics",
                    1 => "Food",
                    2 => "Construction",
                    3 => "Furniture",
                    4 => "Industrial",
                    _ => ""  // Gasse F: any
                };

                for (int bay = 0; bay < WarehouseConfig.RackBays; bay++)
                {
                    for (int level = 0; level < WarehouseConfig.RackLevels; level++)
                    {
                        var slot = StorageSlot.Create(aisle, bay, level, category);

                        // World position: aisle corridors 4m apart, bays 3m deep, levels 1.5m high
                        slot.WorldPosition = WarehouseConfig.RackGridOrigin + new Vector3(
                            aisle * WarehouseConfig.RackAisleSpacing,
                            bay * WarehouseConfig.RackBaySpacing,
                            level * WarehouseConfig.RackLevelHeight
                        );

                        // Only occupancy is taken from the saved slot; category and position
                        // always come from the code above, so changing the aisle mapping changes
                        // existing saved slots on the next load.
                        if (persisted.TryGetValue(slot.SlotId, out var existing))
                        {
                            slot.IsOccupied = existing.IsOccupied;
                            slot.OccupiedByPalletId = existing.OccupiedByPalletId;
                        }

                        SlotGrid[slot.SlotId] = slot;
                    }
                }
            }

            // Persist the generated grid
            _data.Slots.Clear();
            _data.Slots.AddRange(SlotGrid.Values);
        }

        // ──────────────────────────────────────────────────────────────
        // Slot Queries
        // ──────────────────────────────────────────────────────────────

        /// <summary>Returns the nearest free slot for a given goods category, or null if none.</summary>
        public StorageSlot FindFreeSlot(string category)
        {
            // Linear scan over all 144 slots. Aisle order is not part of the sort, so among equal
            // level and bay the winner depends on dictionary enumeration order, which here follows
            // insertion (aisle A first).
            return SlotGrid.Values
                .Where(s => !s.IsOccupied && (string.IsNullOrEmpty(s.AllowedCategory) || s.AllowedCategory == category))
                .OrderBy(s => s.LevelIndex)   // prefer lower levels (easier to reach)
                .ThenBy(s => s.BayIndex)
                .FirstOrDefault();
        }

        /// <summary>
        /// Validates that a pallet of a given category can be placed in the specified slot.
        /// Returns (false, reason) if forbidden.
        /// </summary>
        public (bool valid, string reason) ValidateStorage(string palletId, string slotId)
        {
            // Checks run in this order so the player sees the most basic problem first: unknown
            // slot, then occupied, then missing pallet, then wrong aisle.
            if (!SlotGrid.TryGetValue(slotId, out var slot))
                return (false, "Lagerplatz nicht gefunden.");

            if (slot.IsOccupied)
                return (false, "Lagerplatz ist bereits belegt.");

            var pallet = _data.Inventory.FirstOrDefault(p => p.PalletId == palletId);
            if (pallet == null)
                return (false, "Palette nicht im Inventar.");

            // Enforce category-to-aisle rule
            if (!string.IsNullOrEmpty(slot.AllowedCategory) && slot.AllowedCategory != pallet.Category)
                return (false, $"Falsche Gasse! {pallet.Category}-Ware gehört nicht in Gasse {slot.AisleLetter}.");

            return (true, string.Empty);
        }

        // ──────────────────────────────────────────────────────────────
        // Placement / Removal
        // ──────────────────────────────────────────────────────────────

        /// <summary>Assigns a pallet to a slot and marks it as occupied.</summary>
        public void AssignPallet(string palletId, string slotId)
        {
            // Unlike ValidateStorage this does no occupancy or category check; callers are
            // expected to validate first, otherwise an occupied slot is silently overwritten.
            if (!SlotGrid.TryGetValue(slotId, out var slot)) return;
            var pallet = _data.Inventory.FirstOrDefault(p => p.PalletId == palletId);
            if (pallet == null) return;

            slot.IsOccupied = true;
            slot.OccupiedByPalletId = palletId;
            pallet.AssignedSlotId = slotId;
            pallet.IsPickedUp = false;
            // Slot state lives in _data.Slots, which holds the same StorageSlot objects as
            // SlotGrid, so saving here is expected to capture the slot change as well.
            _data.SaveInventory();
        }

        /// <summary>Frees a slot (pallet removed).</summary>
        public void FreeSlot(string slotId)
        {
            if (!SlotGrid.TryGetValue(slotId, out var slot)) return;
            // The pallet keeps its AssignedSlotId; if the caller does not clear it or mark the
            // pallet picked up, RunInventoryCheck will report this slot as not occupied.
            slot.IsOccupied = false;
            slot.OccupiedByPalletId = null;
            _data.SaveInventory();
        }

        // ──────────────────────────────────────────────────────────────
        // Inventory Check Validation
        // ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Runs a full consistency check between slot occupancy and inventory list.
        /// Returns a list of discrepancies (empty = all good).
        /// </summary>
        public List<string> RunInventoryCheck()
        {
            var issues = new List<string>();

            // First pass: every occupied slot must point to an inventory pallet that points back
            // to the same slot.
            foreach (var slot in SlotGrid.Values.Where(s => s.IsOccupied))
            {
                var pallet = _data.Inventory.FirstOrDefault(p => p.PalletId == slot.OccupiedByPalletId);
                if (pallet == null)
                    issues.Add($"Slot {slot.SlotId}: Palette {slot.OccupiedByPalletId} fehlt im Inventar!");
                else if (pallet.AssignedSlotId != slot.SlotId)
                    issues.Add($"Slot {slot.SlotId}: Palette {pallet.PalletId} hat falschen Slot-Eintrag ({pallet.AssignedSlotId}).");
            }

            // Pallets marked as stored but not actually in a slot
            foreach (var p in _data.Inventory.Where(p => p.AssignedSlotId != null && !p.IsPickedUp))
            {
                // Second pass covers the reverse direction; an assigned id that is not in the grid
                // at all is reported the same way as a free slot.
                if (!SlotGrid.TryGetValue(p.AssignedSlotId, out var slot) || !slot.IsOccupied)
                    issues.Add($"Palette {p.PalletId} ({p.ArticleName}): Slot {p.AssignedSlotId} nicht belegt!");
            }

            return issues;
        }

        // ──────────────────────────────────────────────────────────────
        // Blip / Navigation Helpers
        // ──────────────────────────────────────────────────────────────

        /// <summary>Sets the active task blip for GPS navigation to a warehouse position.</summary>
        public void SetTaskBlip(Vector3 position, string name)
        {
            // Only one task blip exists at a time; the previous one is deleted before a new one is
            // created so old routes do not stay on the map.
            _activeTaskBlip?.Delete();
            _activeTaskBlip = World.CreateBlip(position);
            _activeTaskBlip.Sprite = BlipSprite.Waypoint;
            _activeTaskBlip.Color = BlipColor.Yellow;
            _activeTaskBlip.Name = name;
            _activeTaskBlip.ShowRoute = true;
        }

        public void ClearTaskBlip()
        {
            _activeTaskBlip?.Delete();
            _activeTaskBlip = null;
        }

        // ──────────────────────────────────────────────────────────────
        // Tick
        // ──────────────────────────────────────────────────────────────

        public void Tick()
        {
        }

        // ──────────────────────────────────────────────────────────────
        // Cleanup
        // ──────────────────────────────────────────────────────────────

        public void CleanUp()
        {
            // The reference is not cleared here, so calling CleanUp and then ClearTaskBlip deletes
            // the same blip twice.
            _activeTaskBlip?.Delete();
        }

        // ──────────────────────────────────────────────────────────────
        // Statistics
        // ──────────────────────────────────────────────────────────────

        public int TotalSlots => SlotGrid.Count;
        public int OccupiedSlots => SlotGrid.Values.Count(s => s.IsOccupied);
        public int FreeSlots => TotalSlots - OccupiedSlots;
        /// <summary>
        /// Zero guard for an empty grid; with the full grid, 36 occupied gives 36 / 144 × 100 = 25.
        /// </summary>
        public float OccupancyPercent => TotalSlots == 0 ? 0 : (float)OccupiedSlots / TotalSlots * 100f;
    }
}
