/*
 * Defines the save-game data and the warehouse objects that the managers read and change: a
 * SaveData root with career statistics and a shift history, rack slots, pallets, inbound and
 * outbound orders, pick lists and incident records. Properties marked JsonIgnore are computed from
 * stored fields, so Newtonsoft.Json skips them when saving. StorageSlot.WorldPosition is also
 * skipped, so WarehouseManager rebuilds every slot through StorageSlot.Create and copies back only
 * the persisted occupancy fields. Several classes create an eight-character uppercase hex id from
 * a Guid when they are constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fachlagerrist.Core
{
    // ──────────────────────────────────────────────────────────────
    // SaveData – root JSON document
    // ──────────────────────────────────────────────────────────────

    public class SaveData
    {
        /// <summary>
        /// Both members start as empty objects rather than null, so a new save can be read and
        /// written before any shift has run.
        /// </summary>
        public PlayerStats Stats { get; set; } = new PlayerStats();
        public List<ShiftData> Shifts { get; set; } = new List<ShiftData>();
    }

    // ──────────────────────────────────────────────────────────────
    // PlayerStats
    // ──────────────────────────────────────────────────────────────

    public class PlayerStats
    {
        public float TotalEarned { get; set; }
        public int TotalShifts { get; set; }
        public int TotalDeliveries { get; set; }
        public int TotalPickLists { get; set; }
        public int TotalShipments { get; set; }
        public int TotalErrors { get; set; }
        public int TotalAccidents { get; set; }
        public DateTime LastShiftEnd { get; set; }
        public List<string> CompletedShiftIds { get; set; } = new List<string>();
        public bool HasForkLiftLicense { get; set; }
    }

    // ──────────────────────────────────────────────────────────────
    // ShiftData
    // ──────────────────────────────────────────────────────────────

    public class ShiftData
    {
        /// <summary>
        /// Takes the first 8 of the 32 hex digits from a new Guid, uppercased, so the id is shorter
        /// but less unique than the full Guid; a deserialized value replaces it.
        /// </summary>
        public string ShiftId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int PlannedHours { get; set; }
        public float PlannedRealMinutes { get; set; }
        public float HourlyWage { get; set; }
        public List<string> EventLog { get; set; } = new List<string>();
        public float BasePay { get; set; }
        public float TotalBonuses { get; set; }
        public float TotalDeductions { get; set; }
        public int DeliveriesHandled { get; set; }
        public int PickListsDone { get; set; }
        public int ShipmentsLoaded { get; set; }
        public int ErrorCount { get; set; }

        /// <summary>
        /// Bonuses add to the base pay and deductions subtract from it, e.g. 120 + 15 − 10 = 125.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float NetPay => BasePay + TotalBonuses - TotalDeductions;
        /// <summary>
        /// Returns zero whenever EndTime is not later than StartTime, which includes a running
        /// shift whose EndTime is still the default.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan Duration => EndTime > StartTime ? EndTime - StartTime : TimeSpan.Zero;
        /// <summary>
        /// An unset EndTime (DateTime.MinValue) marks the shift as still running, so ending a shift
        /// means assigning EndTime.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsActive => EndTime == default;

        /// <summary>
        /// Stamps each entry with local wall-clock time as hours and minutes only, while the other
        /// timestamps in this file use UtcNow.
        /// </summary>
        public void AddLog(string entry)
        {
            EventLog.Add($"[{DateTime.Now:HH:mm}] {entry}");
        }
    }

    // ──────────────────────────────────────────────────────────────
    // StorageSlot – a single rackslot in the grid
    // ──────────────────────────────────────────────────────────────

    public class StorageSlot
    {
        public string SlotId { get; set; } = string.Empty;        // "A-01-2"
        public int AisleIndex { get; set; }                        // A=0, B=1, ...
        public int BayIndex { get; set; }                          // 0–5
        public int LevelIndex { get; set; }                        // 0–3
        public bool IsOccupied { get; set; }
        public string OccupiedByPalletId { get; set; }             // null if free
        public string AllowedCategory { get; set; } = string.Empty; // only this category goes here
        /// <summary>
        /// Not saved; WarehouseManager computes it from the grid origin and spacing each time the
        /// grid is built.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public GTA.Math.Vector3 WorldPosition { get; set; }

        /// <summary>
        /// Turns the index into a letter by offset from 'A', so 0 gives "A" and 2 gives "C".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string AisleLetter => ((char)('A' + AisleIndex)).ToString();

        /// <summary>
        /// Converts zero-based indices into a one-based label with the bay padded to two digits,
        /// e.g. aisle 2, bay 4, level 0 gives "C-05-1".
        /// </summary>
        public static string BuildId(int aisle, int bay, int level) =>
            $"{(char)('A' + aisle)}-{bay + 1:D2}-{level + 1}";

        /// <summary>
        /// An empty allowedCategory means the slot accepts any category, because WarehouseManager
        /// treats null or empty as unrestricted.
        /// </summary>
        public static StorageSlot Create(int aisle, int bay, int level, string allowedCategory = "")
        {
            return new StorageSlot
            {
                SlotId = BuildId(aisle, bay, level),
                AisleIndex = aisle,
                BayIndex = bay,
                LevelIndex = level,
                AllowedCategory = allowedCategory
            };
        }
    }

    // ──────────────────────────────────────────────────────────────
    // Pallet – an item being handled in the warehouse
    // ──────────────────────────────────────────────────────────────

    public class Pallet
    {
        public string PalletId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public string ArticleId { get; set; } = string.Empty;
        public string ArticleName { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public float WeightKg { get; set; }
        public string DeliveryOrderId { get; set; } = string.Empty;
        public DateTime ReceivedAt { get; set; } = DateTime.UtcNow;
        public string AssignedSlotId { get; set; }                // null = not placed yet
        public bool IsDamaged { get; set; }
        public bool IsPickedUp { get; set; }                      // currently held by player

        /// <summary>
        /// Scales the category's BaseValue by the pallet's share of the category maximum weight;
        /// with BaseValue 1000, MaxWeightKg 500 and 250 kg the result is 500. An unknown category
        /// returns 0.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float EstimatedValue
        {
            get
            {
                if (!Config.WarehouseConfig.GoodsCategories.TryGetValue(Category, out var cat)) return 0f;
                return cat.BaseValue * (WeightKg / cat.MaxWeightKg);
            }
        }

        /// <summary>
        /// A pallet counts as stored only while it has a slot and is not being held;
        /// WarehouseManager.AssignPallet sets both fields together.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsStored => AssignedSlotId != null && !IsPickedUp;

        public static Pallet Create(string articleId, string articleName, string category,
            float weightKg, string deliveryOrderId)
        {
            return new Pallet
            {
                ArticleId = articleId,
                ArticleName = articleName,
                Category = category,
                WeightKg = weightKg,
                DeliveryOrderId = deliveryOrderId
            };
        }
    }

    // ──────────────────────────────────────────────────────────────
    // DeliveryOrder – inbound truck delivery
    // ──────────────────────────────────────────────────────────────

    public class DeliveryOrder
    {
        public string OrderId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public string TruckLicensePlate { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public DateTime ExpectedArrival { get; set; }
        public bool IsChecked { get; set; }                       // inventory check done
        public bool IsUnloaded { get; set; }
        public List<Pallet> Pallets { get; set; } = new List<Pallet>();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public int DockIndex { get; set; }
        public bool HasWrongDelivery { get; set; }                // supplier sent wrong items

        [Newtonsoft.Json.JsonIgnore]
        public bool IsComplete => IsChecked && IsUnloaded;
        [Newtonsoft.Json.JsonIgnore]
        public int TotalPallets => Pallets.Count;
        /// <summary>
        /// Counts a pallet as unloaded once it is either held or assigned to a slot, so a pallet
        /// the player is carrying already counts.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int UnloadedPallets => Pallets.FindAll(p => p.AssignedSlotId != null || p.IsPickedUp).Count;
    }

    // ──────────────────────────────────────────────────────────────
    // PickList – outbound order picking
    // ──────────────────────────────────────────────────────────────

    public class PickList
    {
        public string ListId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public string CustomerName { get; set; } = string.Empty;
        public List<PickItem> Items { get; set; } = new List<PickItem>();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime Deadline { get; set; }
        public bool IsExpress { get; set; }
        public bool IsComplete { get; set; }

        /// <summary>
        /// Sums quantities rather than counting lines, so one item with Quantity 4 adds 4.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int TotalItems => Items.Sum(i => i.Quantity);
        [Newtonsoft.Json.JsonIgnore]
        public int PickedItems => Items.Where(i => i.IsPicked).Sum(i => i.Quantity);
        /// <summary>
        /// Weighted by quantity: 3 picked units out of 5 gives 60. A list with no items reports 0
        /// instead of dividing by zero.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float ProgressPercent => TotalItems == 0 ? 0 : (float)PickedItems / TotalItems * 100f;
    }

    public class PickItem
    {
        public string ArticleId { get; set; } = string.Empty;
        public string ArticleName { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public bool IsPicked { get; set; }
        public string SlotId { get; set; } = string.Empty;
        public string PalletId { get; set; } = string.Empty;
    }

    // ──────────────────────────────────────────────────────────────
    // ShippingOrder – outbound truck loading
    // ──────────────────────────────────────────────────────────────

    public class ShippingOrder
    {
        public string OrderId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public string RecipientName { get; set; } = string.Empty;
        public string Destination { get; set; } = string.Empty;
        public List<string> PalletIds { get; set; } = new List<string>();
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime DepartureTime { get; set; }
        public bool PalletsReady { get; set; }
        public bool TruckLoaded { get; set; }
        public bool ControlDone { get; set; }
        public int DockIndex { get; set; }

        /// <summary>
        /// All three steps, staging, loading and the final control, must be true; the flags can be
        /// set in any order.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsComplete => PalletsReady && TruckLoaded && ControlDone;
    }

    // ──────────────────────────────────────────────────────────────
    // RandomEvent – workplace incidents
    // ──────────────────────────────────────────────────────────────

    public class RandomEvent
    {
        public string EventId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public RandomEventType EventType { get; set; }
        public string Description { get; set; } = string.Empty;
        public DateTime TriggeredAt { get; set; } = DateTime.UtcNow;
        public bool IsResolved { get; set; }
        public string RelatedId { get; set; }  // e.g. PalletId or OrderId

        /// <summary>
        /// RelatedId is left null when the event concerns no particular pallet or order.
        /// </summary>
        public static RandomEvent Create(RandomEventType type, string description, string relatedId = null)
        {
            return new RandomEvent
            {
                EventType = type,
                Description = description,
                RelatedId = relatedId
            };
        }
    }
}
