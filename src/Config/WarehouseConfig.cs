/*
 * Gathers the warehouse job's fixed settings in one static class: hotkeys, interaction and trigger
 * radii, rack grid size, forklift limits, pay and penalty amounts, timer intervals, character and
 * vehicle model names, world coordinates, the license exam question bank and the goods catalogue.
 * Two small immutable classes, GoodsCategory and LicenseQuestion, supply the entries of the
 * catalogue and the question bank, and they are built once when WarehouseConfig's static fields
 * initialize. Nothing here runs logic or tracks changing state, and no field is reassigned after
 * type initialization.
 */
using System.Collections.Generic;
using GTA.Math;
using WinFormsKeys = System.Windows.Forms.Keys;

namespace Fachlagerrist.Config
{
    /// <summary>
    /// Members come in two kinds: const values are copied into calling code when it compiles, so
    /// changing one means rebuilding its callers, while static readonly fields are read at run
    /// time. Readonly fixes only the array or dictionary reference, not its contents.
    /// StorageDropZones and StorageSlotsByZone are paired by index, with zone i owning the slot
    /// list at position i, so both must keep the same length (four) and the same order.
    /// </summary>
    public static class WarehouseConfig
    {
        /// <summary>
        /// The doubled backslashes are C# escapes, so the stored text is three folder names joined
        /// by single backslashes. It has no drive or leading separator, which makes it a relative
        /// path.
        /// </summary>
        public const string SaveFolder = "GalnomexScripts\\Fachlagerrist\\Data";

        // Hotkeys
        public const WinFormsKeys MenuKey          = WinFormsKeys.F6;
        public const WinFormsKeys ForkUpKey        = WinFormsKeys.NumPad8;
        public const WinFormsKeys ForkDownKey      = WinFormsKeys.NumPad2;
        public const WinFormsKeys ForkTiltForwardKey = WinFormsKeys.NumPad4;
        public const WinFormsKeys ForkTiltBackKey  = WinFormsKeys.NumPad6;
        public const WinFormsKeys InteractKey      = WinFormsKeys.E;

        // Timeclock
        public const float TimeclockRadius = 2.5f;

        // License exam
        public const float LicenseExamRadius = 2.5f;
        /// <summary>
        /// Against the ten entries in LicenseQuestions, 7 correct answers is a 70 percent pass
        /// mark.
        /// </summary>
        public const int LicensePassScore = 7;

        // Trigger zones
        public const float StorageDropZoneRadius = 4.0f;
        public const float DisposalZoneRadius = 5.0f;

        // Storage rack grid: 6 aisles x 6 bays x 4 levels = 144 slots
        public const int RackAisles = 6;
        public const int RackBays = 6;
        public const int RackLevels = 4;
        /// <summary>
        /// From the first aisle to the last, the spacing adds up to 5 × 4.0 = 20 units. Bays span 5
        /// × 3.0 = 15 units and levels span 3 × 1.5 = 4.5 units.
        /// </summary>
        public const float RackAisleSpacing = 4.0f;  // between aisles
        public const float RackBaySpacing = 3.0f;     // between bays in same aisle
        public const float RackLevelHeight = 1.5f;    // height between levels

        public const string ForkLiftModel = "forklift";
        public const float ForkLiftMaxSpeed = 8.0f;
        public const float ForkMaxHeight = 5.0f;
        public const float ForkLiftSpeed = 0.8f;
        public const float ForkTiltMaxAngle = 10.0f;
        public const float ForkTiltSpeed = 2.0f;
        public const float TipOverThreshold = 3000f;
        public const float ForkLiftInteractRadius = 3.0f;
        public const float PalletInteractRadius = 2.0f;
        public const float OfficeInteractRadius = 3.0f;
        public const float DockInteractRadius = 5.0f;
        public const float SlotInteractRadius = 2.5f;

        /// <summary>
        /// Eight hours at this rate is 8 × 16.50 = 132.00, which is less than a single
        /// DeductionAccident of 150. Measured against this wage, the 50 error-free bonus is about
        /// three hours of pay (50 / 16.50 ≈ 3.03).
        /// </summary>
        public const float HourlyWage = 16.50f;
        /// <summary>
        /// Applied to ShiftDurationsHours, this makes shifts of 6, 8 and 10 game hours last 30, 40
        /// and 50 real minutes.
        /// </summary>
        public const float GameHourToRealMinutes = 5.0f;
        public const float BonusErrorFreeShift = 50f;
        public const float BonusExpressComplete = 30f;
        public const float DeductionDamage = 80f;
        public const float DeductionWrongSlot = 25f;
        public const float DeductionAccident = 150f;
        public const float DeductionMissedDeadline = 40f;

        /// <summary>
        /// 600000 ms is 10 real minutes between random events. AutosaveIntervalMs is 300000 ms, or
        /// 5 minutes, so two autosave intervals fit into one event interval.
        /// </summary>
        public const int RandomEventIntervalMs = 600000;
        public const int AutosaveIntervalMs = 300000;

        /// <summary>
        /// Model names are plain strings, so a misspelled name still compiles and the compiler does
        /// not catch it. The same applies to ColleagueModels below.
        /// </summary>
        public const string TruckDriverModel = "s_m_m_truckdriver_01";
        public const string SecurityModel = "s_m_m_security_01";
        public const string ShiftLeaderModel = "s_m_m_warehouse_01";
        public const string DeliveryTruckModel = "phantom";

        // Location coordinates
        public static readonly Vector3 WarehouseEntrance = new Vector3(-530.0f, -3065.0f, 6.1f);
        public static readonly float WarehouseEntranceHeading = 90f;
        public static readonly Vector3 OfficePosition = new Vector3(-520f, -3055f, 6.1f);
        public static readonly Vector3 TimeclockPosition = new Vector3(211.93f, -3091.67f, 7.02f);
        public static readonly Vector3 LicenseExamPosition = new Vector3(275.5f, -3015.4f, 6.1f);

        // Forklift operator license exam questions
        public static readonly LicenseQuestion[] LicenseQuestions = new[]
        {
            new LicenseQuestion("What is the maximum driving speed of a forklift inside a warehouse?", new[] { "6 km/h", "10 km/h", "20 km/h", "No limit" }, 0),
            new LicenseQuestion("How must loads be positioned while driving?", new[] { "As high as possible", "Low and tilted back", "At head height", "Freely suspended" }, 1),
            new LicenseQuestion("What must be checked before starting a forklift?", new[] { "Tire pressure", "Fork height and fluids", "Paint condition", "Seat heating" }, 1),
            new LicenseQuestion("Who is allowed to operate a forklift?", new[] { "Any employee", "Only certified forklift operators", "Only the shift leader", "Nobody without a helmet" }, 1),
            new LicenseQuestion("What should you do if the forklift breaks down during a shift?", new[] { "Continue until end of shift", "Stop immediately and notify the shift leader", "Repair it yourself", "Ignore it" }, 1),
            new LicenseQuestion("How is the stability of a forklift determined?", new[] { "By the weight of the forks", "By the center of gravity, load, and wheelbase", "By tire size", "By engine power" }, 1),
            new LicenseQuestion("What does the load diagram on a forklift indicate?", new[] { "The maximum driving speed", "Permitted load based on lift height and load center", "The tank capacity", "The maintenance schedule" }, 1),
            new LicenseQuestion("How should you behave at intersections inside the warehouse?", new[] { "Full speed", "Honk and drive slowly", "Turn on hazard lights", "Always stop" }, 1),
            new LicenseQuestion("What must be observed when setting down a load?", new[] { "Drop the load as fast as possible", "Lower the forks slowly and ensure the area is clear", "Turn off the engine", "Drop the load from 2m height" }, 1),
            new LicenseQuestion("What must be done with the forklift after the shift?", new[] { "Park anywhere", "Park in designated spot, lower forks, remove key", "Raise forks to maximum", "Leave engine running" }, 1),
        };

        /// <summary>
        /// The three docks share X = 305 and sit roughly 31 to 33 units apart along Y (-3093,
        /// -3062, -3029). A single TruckDockHeading serves all of them.
        /// </summary>
        public static readonly Vector3[] TruckDockPositions = new[]
        {
            new Vector3(305.0f, -3093.0f, 5.83f),   // Dock WEST
            new Vector3(305.0f, -3062.0f, 5.82f),   // Dock MIDDLE
            new Vector3(305.0f, -3029.0f, 5.98f),   // Dock EAST
        };
        public static readonly float TruckDockHeading = 180f;

        // Storage drop zones at the back of the warehouse, each with its own slots
        public static readonly Vector3[] StorageDropZones = new[]
        {
            new Vector3(143.6f, -3187.8f, 5.86f),  // Center-back zone
            new Vector3(130.5f, -3187.2f, 5.86f),  // Left-back zone
            new Vector3(132.9f, -3213.4f, 5.86f),  // Left-front zone
            new Vector3(144.0f, -3212.5f, 5.86f),  // Right-front zone
        };
        public static readonly Vector3 DisposalZonePosition = new Vector3(111.25f, -3214.83f, 7.54f);  // Disposal area front-left

        // Zone-to-slot mapping: which slots belong to which zone
        public static readonly Vector3[][] StorageSlotsByZone = new[]
        {
            // Zone 0 (center-back): 4 slots
            new[]
            {
                new Vector3(146.3784f, -3190.295f, 5.8576f),
                new Vector3(140.7551f, -3184.062f, 5.8576f),
                new Vector3(140.4818f, -3190.105f, 5.8576f),
                new Vector3(146.4262f, -3183.851f, 5.8576f),
            },
            // Zone 1 (left-back): 4 slots
            new[]
            {
                new Vector3(134.4435f, -3184.272f, 5.8576f),
                new Vector3(128.4732f, -3183.635f, 5.8695f),
                new Vector3(128.349f, -3189.961f, 5.8707f),
                new Vector3(134.4975f, -3190.308f, 5.8576f),
            },
            // Zone 2 (left-front): 2 slots
            new[]
            {
                new Vector3(132.993f, -3210.357f, 5.8576f),
                new Vector3(133.0535f, -3216.153f, 5.8576f),
            },
            // Zone 3 (right-front): 2 slots
            new[]
            {
                new Vector3(144.8936f, -3210.205f, 5.8576f),
                new Vector3(144.8659f, -3216.588f, 5.8576f),
            },
        };

        // Workspace positions
        public static readonly Vector3 UnloadingZone = new Vector3(295f, -3062f, 6f);  // Right of dock middle
        public static readonly Vector3 PickingZone = new Vector3(292f, -3055f, 6f);    // Cross aisle
        public static readonly Vector3 ShippingBay = new Vector3(285f, -3075f, 6f);    // Center storage area
        /// <summary>
        /// The spots lie in a line along X at 3.0-unit steps (298, 295, 292), on the same Y as the
        /// middle dock. All of them share ForkLiftParkHeading.
        /// </summary>
        public static readonly Vector3[] ForkLiftParkingSpots = new[]
        {
            new Vector3(298.0f, -3062f, 5.82f),  // Near dock MIDDLE
            new Vector3(295.0f, -3062f, 5.82f),
            new Vector3(292.0f, -3062f, 5.82f),
        };
        public static readonly float ForkLiftParkHeading = 90f;

        /// <summary>
        /// The array holds 70 positions in all (20 + 20 + 9 + 9 + 12). Within each group,
        /// neighbouring positions are 3.5 units apart in both X and Y, and every position in a
        /// group uses the same Z value.
        /// </summary>
        public static readonly Vector3[] BoxSpawnPositions = new[]
        {
            // Left column: 20 slots across 5 rows
            new Vector3(308f, -3040f, 5.85f), new Vector3(304.5f, -3040f, 5.85f), new Vector3(301f, -3040f, 5.85f), new Vector3(297.5f, -3040f, 5.85f),
            new Vector3(308f, -3043.5f, 5.85f), new Vector3(304.5f, -3043.5f, 5.85f), new Vector3(301f, -3043.5f, 5.85f), new Vector3(297.5f, -3043.5f, 5.85f),
            new Vector3(308f, -3047f, 5.85f), new Vector3(304.5f, -3047f, 5.85f), new Vector3(301f, -3047f, 5.85f), new Vector3(297.5f, -3047f, 5.85f),
            new Vector3(308f, -3050.5f, 5.85f), new Vector3(304.5f, -3050.5f, 5.85f), new Vector3(301f, -3050.5f, 5.85f), new Vector3(297.5f, -3050.5f, 5.85f),
            new Vector3(308f, -3054f, 5.85f), new Vector3(304.5f, -3054f, 5.85f), new Vector3(301f, -3054f, 5.85f), new Vector3(297.5f, -3054f, 5.85f),
            // Right column: 20 slots across 5 rows
            new Vector3(308f, -3027f, 5.98f), new Vector3(304.5f, -3027f, 5.98f), new Vector3(301f, -3027f, 5.98f), new Vector3(297.5f, -3027f, 5.98f),
            new Vector3(308f, -3030.5f, 5.98f), new Vector3(304.5f, -3030.5f, 5.98f), new Vector3(301f, -3030.5f, 5.98f), new Vector3(297.5f, -3030.5f, 5.98f),
            new Vector3(308f, -3034f, 5.98f), new Vector3(304.5f, -3034f, 5.98f), new Vector3(301f, -3034f, 5.98f), new Vector3(297.5f, -3034f, 5.98f),
            new Vector3(308f, -3037.5f, 5.98f), new Vector3(304.5f, -3037.5f, 5.98f), new Vector3(301f, -3037.5f, 5.98f), new Vector3(297.5f, -3037.5f, 5.98f),
            new Vector3(308f, -3041f, 5.98f), new Vector3(304.5f, -3041f, 5.98f), new Vector3(301f, -3041f, 5.98f), new Vector3(297.5f, -3041f, 5.98f),
            // New side: 9 slots (Z=5.9)
            new Vector3(169f, -3072f, 5.9f), new Vector3(165.5f, -3072f, 5.9f), new Vector3(162f, -3072f, 5.9f),
            new Vector3(169f, -3075.5f, 5.9f), new Vector3(165.5f, -3075.5f, 5.9f), new Vector3(162f, -3075.5f, 5.9f),
            new Vector3(169f, -3079f, 5.9f), new Vector3(165.5f, -3079f, 5.9f), new Vector3(162f, -3079f, 5.9f),
            // Next zone: 9 slots across 3 rows
            new Vector3(237f, -3047f, 6.0f), new Vector3(233.5f, -3047f, 6.0f), new Vector3(230f, -3047f, 6.0f),
            new Vector3(237f, -3050.5f, 6.0f), new Vector3(233.5f, -3050.5f, 6.0f), new Vector3(230f, -3050.5f, 6.0f),
            new Vector3(237f, -3054f, 6.0f), new Vector3(233.5f, -3054f, 6.0f), new Vector3(230f, -3054f, 6.0f),
            // Final zone: 12 slots across 4 rows
            new Vector3(270f, -3013f, 5.73f), new Vector3(266.5f, -3013f, 5.73f), new Vector3(263f, -3013f, 5.73f),
            new Vector3(270f, -3016.5f, 5.73f), new Vector3(266.5f, -3016.5f, 5.73f), new Vector3(263f, -3016.5f, 5.73f),
            new Vector3(270f, -3020f, 5.73f), new Vector3(266.5f, -3020f, 5.73f), new Vector3(263f, -3020f, 5.73f),
            new Vector3(270f, -3023.5f, 5.73f), new Vector3(266.5f, -3023.5f, 5.73f), new Vector3(263f, -3023.5f, 5.73f),
        };

        public static readonly Vector3 RackGridOrigin = new Vector3(-540f, -3064f, 6.1f);

        // Goods categories
        public static readonly Dictionary<string, GoodsCategory> GoodsCategories = new Dictionary<string, GoodsCategory>
        {
            ["Electronics"] = new GoodsCategory("Electronics", maxWeight: 50f, baseValue: 800f, fragile: true, hexColor: "#4A90D9"),
            ["Food"] = new GoodsCategory("Food", maxWeight: 80f, baseValue: 250f, fragile: true, hexColor: "#7ED321"),
            ["Construction"] = new GoodsCategory("Construction", maxWeight: 400f, baseValue: 150f, fragile: false, hexColor: "#F5A623"),
            ["Furniture"] = new GoodsCategory("Furniture", maxWeight: 150f, baseValue: 400f, fragile: true, hexColor: "#9B59B6"),
            ["Industrial"] = new GoodsCategory("Industrial", maxWeight: 600f, baseValue: 600f, fragile: false, hexColor: "#E74C3C"),
        };

        // Shift durations (in game hours, each game hour = 5 real minutes)
        public static readonly int[] ShiftDurationsHours = { 6, 8, 10 };

        // Colleague character models
        public static readonly string[] ColleagueModels = new[]
        {
            "s_m_m_warehouseassist_01",
            "s_m_y_worker_01",
            "s_m_m_dockwork_01",
            "s_m_y_dockwork_01",
            "s_f_y_factory_01",
            "s_m_m_gentransport",
        };
    }

    /// <summary>
    /// Immutable description of one goods type, with get-only properties set once by the
    /// constructor. In WarehouseConfig.GoodsCategories each key repeats the Name given to its
    /// entry. The dictionary uses the default ordinal, case-sensitive string comparer, so reading a
    /// missing or differently cased key through the indexer throws KeyNotFoundException. Fragile is
    /// true for Electronics, Food and Furniture and false for Construction and Industrial.
    /// </summary>
    public class GoodsCategory
    {
        public string Name { get; }
        public float MaxWeightKg { get; }
        public float BaseValue { get; }
        public bool Fragile { get; }
        /// <summary>
        /// Keeps the text exactly as given, such as "#4A90D9"; nothing here parses or validates it.
        /// </summary>
        public string HexColor { get; }

        /// <summary>
        /// The maxWeight argument is stored as MaxWeightKg, so values passed here are read as
        /// kilograms. No argument is range-checked.
        /// </summary>
        public GoodsCategory(string name, float maxWeight, float baseValue, bool fragile, string hexColor)
        {
            Name = name;
            MaxWeightKg = maxWeight;
            BaseValue = baseValue;
            Fragile = fragile;
            HexColor = hexColor;
        }
    }

    /// <summary>
    /// Immutable entry with one question and its answers. WarehouseConfig.LicenseQuestions holds
    /// ten of these, each with four answers.
    /// </summary>
    public class LicenseQuestion
    {
        public string Text { get; }
        public string[] Answers { get; }
        /// <summary>
        /// Zero-based index into Answers; the first question uses 0 and the other nine use 1. The
        /// constructor does not check the range, so an index at or beyond Answers.Length only fails
        /// with IndexOutOfRangeException when some code indexes Answers with it.
        /// </summary>
        public int CorrectIndex { get; }

        public LicenseQuestion(string text, string[] answers, int correctIndex)
        {
            Text = text;
            // Stores the caller's array reference rather than a copy, so later changes to that
            // array show through Answers.
            Answers = answers;
            CorrectIndex = correctIndex;
        }
    }
}
