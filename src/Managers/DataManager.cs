using System;
using System.Collections.Generic;
using System.IO;
using GTA;
using GTA.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Fachlagerrist.Core;

namespace Fachlagerrist.Managers
{
    /// <summary>
    /// Handles loading and saving all persistent data to JSON files
    /// under the GalnomexScripts/Fachlagerrist/Data directory.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// The data folder sits under the user's Documents folder, so saves survive reinstalling
        /// the script.
        /// </summary>
        private static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "GalnomexScripts", "Fachlagerrist", "Data");

        /// <summary>
        /// Enums are written as names rather than numbers, so reordering an enum does not remap
        /// saved values, but renaming a member breaks loading of older files.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting           = Formatting.Indented,
            NullValueHandling    = NullValueHandling.Include,
            Converters           = { new StringEnumConverter() }
        };

        private readonly object _lock = new object();

        public SaveData Save { get; private set; } = new SaveData();
        public List<StorageSlot> Slots     { get; private set; } = new List<StorageSlot>();
        public List<Pallet>      Inventory { get; private set; } = new List<Pallet>();

        public DataManager()
        {
            // CreateDirectory does nothing if the folder already exists, so running it on every
            // start is harmless.
            Directory.CreateDirectory(DataDir);
            LoadAll();
        }

        private void LoadAll()
        {
            // A missing or unreadable file yields null and falls back to empty data. A corrupt
            // file is kept as a .bak copy before the next save overwrites it.
            Save      = Load<SaveData>("SaveData.json")      ?? new SaveData();
            Inventory = Load<List<Pallet>>("Inventory.json")  ?? new List<Pallet>();
            Slots     = Load<List<StorageSlot>>("Slots.json") ?? new List<StorageSlot>();
        }

        /// <summary>
        /// Returns null when the file is missing or fails to parse, and shows an in-game
        /// notification only for the failure. A file that fails to parse is first copied to a .bak
        /// beside it.
        /// </summary>
        private T Load<T>(string fileName) where T : class
        {
            string path = Path.Combine(DataDir, fileName);
            if (!File.Exists(path)) return null;
            try
            {
                string json = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<T>(json, JsonSettings);
            }
            catch (Exception ex)
            {
                if (ex is JsonException) File.Copy(path, path + ".bak", true);
                Notification.Show($"~r~[Fachlagerrist] Fehler beim Laden von {fileName}: {ex.Message}");
                return null;
            }
        }

        public void SaveAll()
        {
            // One lock covers all three writes, so a concurrent SaveProgress or SaveInventory
            // cannot interleave with them.
            lock (_lock)
            {
                Write("SaveData.json",  Save);
                Write("Inventory.json", Inventory);
                Write("Slots.json",     Slots);
            }
        }

        /// <summary>
        /// Persists the player's save data (stats, shifts, etc.). Thread-safe.
        /// </summary>
        public void SaveProgress()
        {
            lock (_lock)
            {
                Write("SaveData.json", Save);
            }
        }

        /// <summary>
        /// Persists inventory and slot data only. Useful when only physical
        /// storage state has changed (e.g. after stock taking).  Thread-safe.
        /// </summary>
        public void SaveInventory()
        {
            lock (_lock)
            {
                Write("Inventory.json", Inventory);
                Write("Slots.json",     Slots);
            }
        }

        /// <summary>
        /// Writes the whole file in place; an error is reported in game and swallowed, so callers
        /// never see it.
        /// </summary>
        private void Write(string fileName, object obj)
        {
            string path = Path.Combine(DataDir, fileName);
            try
            {
                string json = JsonConvert.SerializeObject(obj, JsonSettings);
                File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                Notification.Show($"~r~[Fachlagerrist] Speicherfehler {fileName}: {ex.Message}");
            }
        }
    }
}
