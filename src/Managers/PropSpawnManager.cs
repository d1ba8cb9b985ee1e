/*
 * Manages the warehouse boxes for one job: it spawns a box prop and map blip for each pallet,
 * tracks each box's state, and places a replacement box in a storage slot when one is delivered.
 * Callers find boxes with the nearest-box queries, then report progress by pallet id through the
 * Mark, Reject, Discard and Deliver methods, which set flags on the shared list of box entries.
 * AllDelivered is derived from that list and the two counters. Delivered replacements are stacked
 * per storage slot using per-slot counts and top heights. CleanUp deletes every prop and blip and
 * resets all state, and SpawnBoxes calls it first, so a new round never overlaps the previous one.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Fachlagerrist.Config;
using Fachlagerrist.Core;

namespace Fachlagerrist.Managers
{
    public class PropSpawnManager
    {
        /// <summary>
        /// Distance in world units that callers can pass as the radius to the nearest-box queries.
        /// </summary>
        public const float PickupRadius = 8f;

        /// <summary>
        /// One of these model names is chosen at random for each spawned box.
        /// </summary>
        private static readonly string[] BoxModels = new[]
        {
            "prop_boxpile_06a",
            "prop_boxpile_07a",
            "prop_boxpile_06b",
            "prop_boxpile_06a"
        };

        /// <summary>
        /// One entry per box that was actually created; its Count is TotalBoxes.
        /// </summary>
        private readonly List<BoxEntry> _boxes = new List<BoxEntry>();
        private readonly Random _rng = new Random();
        private List<Blip> _dropZoneBlips = new List<Blip>();
        private List<Blip> _boxBlips = new List<Blip>();

        public int TotalBoxes => _boxes.Count;
        public int DeliveredBoxes { get; private set; }
        public int DiscardedBoxes { get; private set; }
        /// <summary>
        /// Discarded and rejected boxes are subtracted from the total, so they count as finished
        /// without being delivered. For example, with 10 boxes of which 2 were discarded, 8
        /// deliveries make this true. An empty list always gives false.
        /// </summary>
        public bool AllDelivered => _boxes.Count > 0
                                    && DeliveredBoxes >= _boxes.Count - DiscardedBoxes;

        /// <summary>
        /// Spawns at most one box per pallet, each at a random distinct position from the config
        /// list, then adds the storage zone blip. Pallets beyond the number of positions get no
        /// box. A pallet whose prop fails to spawn is skipped, so TotalBoxes can end up lower than
        /// pallets.Count.
        /// </summary>
        public void SpawnBoxes(List<Pallet> pallets)
        {
            CleanUp();
            DeliveredBoxes = 0;

            var positions = new List<Vector3>(WarehouseConfig.BoxSpawnPositions);
            // shuffle positions for random assignment
            for (int i = positions.Count - 1; i > 0; i--)
            {
                // This is a Fisher–Yates shuffle: j is drawn from 0..i inclusive, so every
                // ordering is equally likely. After the shuffle, taking the first count entries
                // gives each box a random position.
                int j = _rng.Next(i + 1);
                var tmp = positions[i]; positions[i] = positions[j]; positions[j] = tmp;
            }

            int count = Math.Min(pallets.Count, positions.Count);
            for (int i = 0; i < count; i++)
            {
                string modelName = BoxModels[_rng.Next(BoxModels.Length)];
                var model = new Model(modelName);
                // If the chosen model does not load within 5 seconds, a fixed fallback model is
                // requested instead. The result of that second request is not checked.
                if (!model.Request(5000)) { model = new Model("prop_boxpile_07a"); model.Request(3000); }

                var pos = positions[i];
                var prop = World.CreateProp(model, pos, new Vector3(0, 0, 0), true, true);
                model.MarkAsNoLongerNeeded();
                if (prop == null || !prop.Exists()) continue;
                Function.Call(Hash.PLACE_OBJECT_ON_GROUND_PROPERLY, prop.Handle);
                // Recorded after the ground snap, so it holds the settled height rather than the
                // configured one.
                float spawnZ = prop.Position.Z;

                var b = prop.AddBlip();
                b.Sprite = BlipSprite.Crate;
                b.Color  = BlipColor.Yellow;
                b.Scale  = 0.7f;
                b.Name   = "Kiste";
                // Short-range blips show on the minimap only when the player is nearby.
                b.IsShortRange = true;
                // Each box independently has a 10% chance of being flagged as a wrong delivery.
                // This is decided here at spawn time.
                var entry = new BoxEntry
                {
                    Prop       = prop,
                    Pallet     = pallets[i],
                    BoxBlip    = b,
                    SpawnZ     = spawnZ,
                    IsWrongDelivery = _rng.NextDouble() < 0.10
                };
                _boxes.Add(entry);
            }

            // Storage zone blip
            var sz = World.CreateBlip(new Vector3(138f, -3200f, 5.86f));
            sz.Sprite = BlipSprite.Warehouse;
            sz.Color  = BlipColor.Green;
            sz.Scale  = 1.0f;
            sz.Name   = "Ablagezonen";
            sz.IsShortRange = false;
            Function.Call((Hash)0x742D6FD43115AF73, sz.Handle);
            _dropZoneBlips.Add(sz);
        }

        /// <summary>
        /// Finds the closest box within radius that is still on the ground and undelivered, whether
        /// or not it has been inspected. The comparison is strict, so a box exactly at radius is
        /// not found. On a miss both outputs are null and the method returns false.
        /// </summary>
        public bool TryGetBoxNear(Vector3 pos, float radius, out Prop nearProp, out Pallet nearPallet)
        {
            nearProp   = null;
            nearPallet = null;
            float best = float.MaxValue;
            foreach (var b in _boxes)
            {
                if (b.IsPickedUp || b.IsDelivered || b.Prop == null || !b.Prop.Exists()) continue;
                float d = b.Prop.Position.DistanceTo(pos);
                if (d < radius && d < best)
                {
                    best       = d;
                    nearProp   = b.Prop;
                    nearPallet = b.Pallet;
                }
            }
            return nearProp != null;
        }

        /// <summary>2D variant: only checks X/Y.</summary>
        public bool TryGetLiftedBoxNear2D(Vector3 pos, float radius,
            out Prop nearProp, out Pallet nearPallet)
        {
            nearProp   = null;
            nearPallet = null;
            float best = float.MaxValue;
            foreach (var b in _boxes)
            {
                if (b.IsPickedUp || b.IsDelivered || !b.IsInspected || b.Prop == null || !b.Prop.Exists()) continue;
                float dx = b.Prop.Position.X - pos.X;
                float dy = b.Prop.Position.Y - pos.Y;
                float d  = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d < radius && d < best)
                {
                    best       = d;
                    nearProp   = b.Prop;
                    nearPallet = b.Pallet;
                }
            }
            return nearProp != null;
        }

        /// <summary>Like TryGetBoxNear but only considers boxes that have been inspected.</summary>
        public bool TryGetLiftedBoxNear(Vector3 pos, float radius,
            out Prop nearProp, out Pallet nearPallet)
        {
            nearProp   = null;
            nearPallet = null;
            float best = float.MaxValue;
            foreach (var b in _boxes)
            {
                if (b.IsPickedUp || b.IsDelivered || !b.IsInspected || b.Prop == null || !b.Prop.Exists()) continue;
                float d = b.Prop.Position.DistanceTo(pos);
                if (d < radius && d < best)
                {
                    best       = d;
                    nearProp   = b.Prop;
                    nearPallet = b.Pallet;
                }
            }
            return nearProp != null;
        }

        /// <summary>Box near pos that has NOT yet been inspected.</summary>
        public bool TryGetUninspectedBoxNear(Vector3 pos, float radius,
            out Prop nearProp, out Pallet nearPallet)
        {
            nearProp   = null;
            nearPallet = null;
            float best = float.MaxValue;
            foreach (var b in _boxes)
            {
                if (b.IsPickedUp || b.IsDelivered || b.IsInspected || b.Prop == null || !b.Prop.Exists()) continue;
                float d = b.Prop.Position.DistanceTo(pos);
                if (d < radius && d < best)
                {
                    best       = d;
                    nearProp   = b.Prop;
                    nearPallet = b.Pallet;
                }
            }
            return nearProp != null;
        }

        /// <summary>Returns true if the box for this pallet is a wrong delivery.</summary>
        public bool IsWrongDelivery(string palletId)
        {
            foreach (var b in _boxes)
                if (b.Pallet?.PalletId == palletId) return b.IsWrongDelivery;
            return false;
        }

        /// <summary>Mark a box as inspected.</summary>
        public void MarkInspected(string palletId)
        {
            foreach (var b in _boxes)
                if (b.Pallet?.PalletId == palletId) { b.IsInspected = true; return; }
        }

        /// <summary>Discard a wrong-delivery box: mark it done without a storage spawn.</summary>
        public bool RejectBox(string palletId)
        {
            foreach (var b in _boxes)
            {
                if (b.Pallet?.PalletId != palletId) continue;
                b.IsDelivered = true;
                DiscardedBoxes++;
                RemoveBoxBlip(b);
                if (b.Prop != null && b.Prop.Exists()) b.Prop.MarkAsNoLongerNeeded();
                return AllDelivered;
            }
            return AllDelivered;
        }

        /// <summary>
        /// Hides the box's blip and excludes it from the nearest-box queries until MarkDamaged
        /// clears the flag.
        /// </summary>
        public void MarkPickedUp(string palletId)
        {
            for (int i = 0; i < _boxes.Count; i++)
            {
                var b = _boxes[i];
                if (b.Pallet?.PalletId != palletId) continue;
                b.IsPickedUp = true;
                RemoveBoxBlip(b);
                return;
            }
        }

        /// <summary>
        /// Returns a carried box to the ground state, so the queries can find it again. The
        /// recorded height is updated to wherever the prop is now.
        /// </summary>
        public void MarkDamaged(string palletId)
        {
            foreach (var b in _boxes)
            {
                if (b.Pallet?.PalletId != palletId) continue;
                b.IsPickedUp = false;
                b.IsDamaged  = true;
                if (b.Prop != null && b.Prop.Exists()) b.SpawnZ = b.Prop.Position.Z;
                return;
            }
        }

        /// <summary>
        /// Deletes the prop and nulls the reference, so later existence checks skip this entry.
        /// Calling it twice for the same id increments DiscardedBoxes twice.
        /// </summary>
        public bool DiscardBox(string palletId)
        {
            foreach (var b in _boxes)
            {
                if (b.Pallet?.PalletId != palletId) continue;
                RemoveBoxBlip(b);
                if (b.Prop != null && b.Prop.Exists())
                {
                    b.Prop.MarkAsNoLongerNeeded();
                    b.Prop.Delete();
                    b.Prop = null;
                }
                b.IsDelivered = true;
                DiscardedBoxes++;
                return AllDelivered;
            }
            return AllDelivered;
        }

        /// <summary>Returns true if all boxes are delivered after this one.</summary>
        public bool DeliverBox(string palletId, int zoneIndex)
        {
            foreach (var b in _boxes)
            {
                if (b.Pallet?.PalletId != palletId) continue;
                if (b.IsDelivered) return AllDelivered;
                b.IsDelivered = true;
                DeliveredBoxes++;
                RemoveBoxBlip(b);

                // Delete the original prop.
                // Keep the model reference so we can create a replacement with the same look.
                var origModel = (b.Prop != null && b.Prop.Exists())
                    ? b.Prop.Model : default(Model);
                // The model is read before Delete, because the prop reference is nulled
                // afterwards.
                if (b.Prop != null && b.Prop.Exists())
                {
                    b.Prop.MarkAsNoLongerNeeded();
                    b.Prop.Delete();
                    b.Prop = null;
                }

                // Create a replacement that stays in the zone
                SpawnStoredBox(zoneIndex, b.Pallet, origModel);

                return AllDelivered;
            }
            return AllDelivered;
        }

        /// <summary>
        /// Places a frozen copy of a delivered box in the emptiest slot of the given zone, with at
        /// most 4 boxes stacked per slot. An invalid zone index or an empty slot list does nothing.
        /// The delivery counter has already been incremented by the caller either way.
        /// </summary>
        private void SpawnStoredBox(int zoneIndex, Pallet pallet,
            Model originalModel = default)
        {
            if (zoneIndex < 0 || zoneIndex >= WarehouseConfig.StorageSlotsByZone.Length) return;
            var slots = WarehouseConfig.StorageSlotsByZone[zoneIndex];
            if (slots.Length == 0) return;

            // Find the slot with fewest boxes
            int bestSlot  = 0;
            // Starting at int.MaxValue means the first non-full slot is always accepted. Ties keep
            // the lower slot index.
            int bestCount = int.MaxValue;
            bool allFull  = true;
            for (int i = 0; i < slots.Length; i++)
            {
                // Slots are keyed as zone * 100 + slot, so zone 2, slot 3 gives key 203. This is
                // unique as long as a zone has fewer than 100 slots.
                int k = zoneIndex * 100 + i;
                int c = _slotStackCounts.ContainsKey(k) ? _slotStackCounts[k] : 0;
                if (c < 4) allFull = false;
                if (c < 4 && c < bestCount) { bestCount = c; bestSlot = i; }
            }
            if (allFull)
            {
                // When every slot holds 4 boxes, no prop is spawned, but the box has already been
                // counted as delivered.
                Notification.Show("~g~Stored! ~w~(Zone full – goods stacked away)", false);
                return;
            }
            int key    = zoneIndex * 100 + bestSlot;
            int curStack = _slotStackCounts.ContainsKey(key) ? _slotStackCounts[key] : 0;
            // The count is reserved before the prop is created, so a failed spawn still uses up
            // one of the slot's 4 places.
            _slotStackCounts[key] = curStack + 1;

            var pos = slots[bestSlot];

            // Reuse the original model if it is still loaded
            var model = (originalModel.IsValid && originalModel.IsLoaded)
                ? originalModel : new Model("prop_boxpile_07a");
            // An invalid model, or one that fails to load within 3 seconds, falls back to the
            // fixed crate model.
            if (!model.IsValid || !model.Request(3000))
            { model = new Model("prop_boxpile_07a"); model.Request(3000); }

            // Measure model height for stacking offset
            Vector3 bMin = new Vector3(), bMax = new Vector3();
            model.GetDimensions(ref bMin, ref bMax);
            float boxH = bMax.Z - bMin.Z;
            // The model height is the distance between the bounding-box min and max Z. A near-zero
            // height would collapse the stack, so 0.75 is used instead.
            if (boxH <= 0.01f) boxH = 0.75f; // fallback

            // First box: at the slot on the ground
            // Further boxes: on top of the tracked stack height
            Vector3 spawnPos;
            // The first box in a slot is placed at the slot and snapped to the ground. Each later
            // box sits 0.01 above the tracked top of the stack. For example, a ground box settling
            // at Z 5.0 with height 0.8 records a top of 5.8, so the next box spawns at 5.81.
            if (curStack == 0)
                spawnPos = new Vector3(pos.X, pos.Y, pos.Z); // ground at designated slot
            else
            {
                // Use the tracked top Z of the stack for this slot
                float curTopZ = _slotTopZ.ContainsKey(key)
                    ? _slotTopZ[key]
                    : pos.Z + boxH;
                spawnPos = new Vector3(pos.X, pos.Y, curTopZ + 0.01f);
            }

            // Static prop, not placed on ground automatically
            var prop = World.CreateProp(model, spawnPos, new Vector3(0, 0, 0), false, false);
            model.MarkAsNoLongerNeeded();
            if (prop != null && prop.Exists())
            {
                if (curStack == 0)
                {
                    // Ground slot: snap flat to the floor
                    Function.Call(Hash.PLACE_OBJECT_ON_GROUND_PROPERLY, prop.Handle);
                    // spawnPos is taken from the snapped position, so the obstacle clearing below
                    // is centred on where the box actually rests.
                    spawnPos = prop.Position;
                }
                // Freeze so the stack stays in place
                Function.Call(Hash.FREEZE_ENTITY_POSITION, prop.Handle, true);
                // The prop must be added to the list before ClearObstaclesNear runs. Otherwise the
                // new box would fall within the 5 m radius and be deleted as an obstacle.
                _storedProps.Add(prop);
                // Update tracked top Z for this slot
                _slotTopZ[key] = prop.Position.Z + boxH;

                // Clear any other props (pallets etc.) that may be in the way in this spot
                ClearObstaclesNear(spawnPos, 5f);
            }
        }

        /// <summary>
        /// Draws a correct/wrong label over each inspected, undelivered box within 20 m of the
        /// player, 1.2 above the prop. Picked-up boxes are not excluded, so a carried box keeps its
        /// label.
        /// </summary>
        public void DrawBoxLabels(Vector3 playerPos)
        {
            foreach (var b in _boxes)
            {
                if (b.IsDelivered || !b.IsInspected || b.Prop == null || !b.Prop.Exists()) continue;
                var worldPos = b.Prop.Position + new Vector3(0f, 0f, 1.2f);
                if (worldPos.DistanceTo(playerPos) > 20f) continue;

                OutputArgument sx = new OutputArgument();
                OutputArgument sy = new OutputArgument();
                bool onScreen = Function.Call<bool>(
                    Hash.GET_SCREEN_COORD_FROM_WORLD_COORD,
                    worldPos.X, worldPos.Y, worldPos.Z, sx, sy);
                // The native reports false when the point is off screen. The screen coordinates
                // are only read after that check.
                if (!onScreen) continue;

                float screenX = sx.GetResult<float>();
                float screenY = sy.GetResult<float>();

                string label;
                byte r, g, bv;
                if (b.IsWrongDelivery)
                { label = "\u2717 FALSCHLIEFERUNG"; r = 255; g = 60;  bv = 60; }
                else
                { label = "\u2713 Korrekt";          r = 80;  g = 220; bv = 80; }

                // The wrong-delivery label is longer, so its background rectangle is wider.
                float bgWidth = b.IsWrongDelivery ? 0.095f : 0.060f;
                Function.Call(Hash.DRAW_RECT, screenX, screenY, bgWidth, 0.022f, 0, 0, 0, 160);

                // The text is shifted up by about a third of the 0.022 rectangle height, so it
                // sits centred inside the dark background.
                float textY = screenY - 0.008f;
                Function.Call(Hash.SET_TEXT_FONT, 4);
                Function.Call(Hash.SET_TEXT_SCALE, 0.0f, 0.32f);
                Function.Call(Hash.SET_TEXT_COLOUR, r, g, bv, 255);
                Function.Call(Hash.SET_TEXT_DROPSHADOW, 1, 0, 0, 0, 200);
                Function.Call(Hash.SET_TEXT_CENTRE, true);
                Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, label);
                Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, screenX, textY);
            }
        }

        public bool IsInDropZone(Vector3 pos)
            => GetDropZoneIndex(pos) >= 0;

        /// <summary>
        /// Returns the first zone in config order whose centre is within the shared radius,
        /// inclusive. If none matches, it returns -1. Where zones overlap, the lower index wins.
        /// </summary>
        public int GetDropZoneIndex(Vector3 pos)
        {
            for (int i = 0; i < WarehouseConfig.StorageDropZones.Length; i++)
                if (pos.DistanceTo(WarehouseConfig.StorageDropZones[i]) <= WarehouseConfig.StorageDropZoneRadius) return i;
            return -1;
        }

        /// <summary>
        /// Markers are drawn only while a round is running and boxes remain outstanding. They are
        /// lifted 1.5 above each zone's centre.
        /// </summary>
        public void DrawDropZoneMarkers()
        {
            if (_boxes.Count == 0 || AllDelivered) return;
            foreach (var zone in WarehouseConfig.StorageDropZones)
                Function.Call(Hash.DRAW_MARKER,
                    0,
                    zone.X, zone.Y, zone.Z + 1.5f,
                    0f, 0f, 0f, 0f, 0f, 0f,
                    1.5f, 1.5f, 1.5f,
                    0, 220, 80, 200,
                    true, false, 2, true,
                    false, false, false);
        }

        /// <summary>
        /// Needs at least one configured drop zone, because an empty array throws at the initial
        /// [0] read.
        /// </summary>
        public Vector3 GetNearestDropZone(Vector3 pos)
        {
            Vector3 nearest = WarehouseConfig.StorageDropZones[0];
            float   best    = float.MaxValue;
            foreach (var z in WarehouseConfig.StorageDropZones)
            {
                float d = pos.DistanceTo(z);
                if (d < best) { best = d; nearest = z; }
            }
            return nearest;
        }

        /// <summary>
        /// Any inspected box wins over uninspected ones, even a much farther one. The nearest
        /// uninspected box is returned only when no inspected box is available. If neither exists,
        /// the result is null.
        /// </summary>
        public Vector3? GetNearestUndeliveredBoxPosition(Vector3 from)
        {
            Vector3? inspected      = null; float bestInsp   = float.MaxValue;
            Vector3? uninspected    = null; float bestUninsp = float.MaxValue;
            foreach (var b in _boxes)
            {
                if (b.IsPickedUp || b.IsDelivered || b.Prop == null || !b.Prop.Exists()) continue;
                float d = b.Prop.Position.DistanceTo(from);
                if (b.IsInspected)
                {
                    if (d < bestInsp) { bestInsp = d; inspected = b.Prop.Position; }
                }
                else
                {
                    if (d < bestUninsp) { bestUninsp = d; uninspected = b.Prop.Position; }
                }
            }
            // Prefer inspected boxes, then uninspected
            return inspected ?? uninspected;
        }

        /// <summary>
        /// Uses the same availability rule as TryGetLiftedBoxNear, without the distance limit.
        /// </summary>
        public bool HasInspectedBoxesReady()
        {
            return _boxes.Exists(b => !b.IsPickedUp && !b.IsDelivered
                && b.IsInspected && b.Prop != null && b.Prop.Exists());
        }

        /// <summary>Remove any loose props (pallets etc.) within radius of pos, except our own boxes.</summary>
        private void ClearObstaclesNear(Vector3 pos, float radius)
        {
            var nearby = World.GetNearbyProps(pos, radius);
            foreach (var prop in nearby)
            {
                if (prop == null || !prop.Exists()) continue;
                // Never delete our own prop entities (boxes, stored boxes)
                bool isOwn = false;
                foreach (var b in _boxes)
                    if (b.Prop != null && b.Prop.Handle == prop.Handle) { isOwn = true; break; }
                if (!isOwn)
                    foreach (var s in _storedProps)
                        if (s != null && s.Handle == prop.Handle) { isOwn = true; break; }
                if (isOwn) continue;

                // Everything else is cleared
                prop.MarkAsNoLongerNeeded();
                prop.Delete();
            }
        }

        /// <summary>
        /// Both delivered and undelivered props are deleted, along with every stored stack.
        /// Clearing the slot dictionaries makes the next deliveries start again from ground level.
        /// </summary>
        public void CleanUp()
        {
            foreach (var b in _boxes)
            {
                if (b.Prop != null && b.Prop.Exists()) { b.Prop.MarkAsNoLongerNeeded(); b.Prop.Delete(); }
            }
            foreach (var box in _boxes) RemoveBoxBlip(box);
            _boxes.Clear();
            DeliveredBoxes = 0;
            DiscardedBoxes = 0;
            _boxBlips.Clear();

            foreach (var b in _dropZoneBlips)
                if (b != null && b.Exists()) b.Delete();
            _dropZoneBlips.Clear();

            foreach (var s in _storedProps)
                if (s != null && s.Exists()) { s.MarkAsNoLongerNeeded(); s.Delete(); }
            _storedProps.Clear();
            _slotStackCounts.Clear();
            _slotTopZ.Clear();
        }

        /// <summary>
        /// Nulling the blip makes a repeat call for the same entry a no-op.
        /// </summary>
        private static void RemoveBoxBlip(BoxEntry b)
        {
            if (b.BoxBlip != null && b.BoxBlip.Exists())
            {
                b.BoxBlip.Delete();
                b.BoxBlip = null;
            }
        }

        /// <summary>
        /// Per-box state. IsPickedUp and IsDelivered remove a box from the nearest-box queries, and
        /// IsInspected splits boxes between the inspected and uninspected lookups.
        /// </summary>
        private class BoxEntry
        {
            public Prop     Prop       { get; set; }
            public Pallet   Pallet     { get; set; }
            public Blip     BoxBlip    { get; set; }
            public float    SpawnZ     { get; set; }
            public bool     IsPickedUp  { get; set; }
            public bool     IsDelivered { get; set; }
            public bool     IsDamaged   { get; set; }
            public bool     IsWrongDelivery { get; set; }
            public bool     IsInspected     { get; set; }
        }

        /// <summary>
        /// Frozen replacement props created by SpawnStoredBox. ClearObstaclesNear never deletes
        /// them, and only CleanUp removes them.
        /// </summary>
        private List<Prop> _storedProps = new List<Prop>();
        /// <summary>
        /// Keyed by zone * 100 + slot. The stack count runs from 0 to 4, and the top Z is where the
        /// next box in that slot is placed.
        /// </summary>
        private Dictionary<int, int> _slotStackCounts = new Dictionary<int,int>();
        private Dictionary<int, float> _slotTopZ     = new Dictionary<int,float>();

    }
}
