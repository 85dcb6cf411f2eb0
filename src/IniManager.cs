/*
 * Saves both inventories to an INI file through ScriptSettings and reads them back, together with
 * two settings. Each save and each load first re-reads the file at iniPath into a new
 * ScriptSettings, so later values in the file are always what load sees. SaveInventory writes the
 * Inventory section from the getters and the public flags; LoadInventory reads the Settings
 * section into its own fields, then passes the inventory values to the setters. The key and blip
 * flag read here are handed out by the two getters at the end.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using GTA.UI;

using System.Windows.Forms;

namespace ScamV
{
	public class IniManager
    {
		DumpsInventory dumpsInventory;
		ChequesInventory chequesInventory;

		/// <summary>
		/// Replaced by a freshly loaded instance on every save and load, so the one passed to the
		/// constructor is kept only until the first call.
		/// </summary>
		ScriptSettings settings;
		string iniPath;

		bool toggleFleecaBlips;

		/// <summary>
		/// F7 stays in effect until LoadInventory reads a key from the file; F7 is also the
		/// fallback when the key is missing.
		/// </summary>
		Keys inventoryKey = Keys.F7;

		public IniManager(DumpsInventory _dumpsInventory, ChequesInventory _chequesInventory, ScriptSettings _settings, string _iniPath, bool _toggleFleecaBlips) {
			dumpsInventory = _dumpsInventory;
			chequesInventory = _chequesInventory;

			settings = _settings;
			iniPath = _iniPath;

			toggleFleecaBlips = _toggleFleecaBlips;
		}

		public void SaveInventory()
        {
			// Loading first means the Settings entries already in the file are carried along when
			// this instance is saved.
			settings = ScriptSettings.Load(iniPath);
			settings.SetValue("Inventory", "Dumps101", dumpsInventory.GetDumps101Count());
			settings.SetValue("Inventory", "Dumps201", dumpsInventory.GetDumps201Count());
			settings.SetValue("Inventory", "Clone101", dumpsInventory.GetClone101Count());
			settings.SetValue("Inventory", "Clone201", dumpsInventory.GetClone201Count());

			settings.SetValue("Inventory", "BlankCheques", chequesInventory.GetBlankCheques());
			settings.SetValue("Inventory", "FakeCheques", chequesInventory.GetFakeCheques());
			settings.SetValue("Inventory", "AccountNumbers", chequesInventory.GetAccountNumbers());
			settings.SetValue("Inventory", "PrinterOwned", chequesInventory.printerOwned);
			settings.SetValue("Inventory", "ContactUnlocked", chequesInventory.contactUnlocked);

			settings.SetValue("Inventory", "FleecaLogs", chequesInventory.GetFleecaLogs());

			settings.Save();
		}

		public void LoadInventory()
        {
			settings = ScriptSettings.Load(iniPath);

			// Main reads it through GetToggleFleecaBlips to decide whether the Fleeca blips are created.
			toggleFleecaBlips = settings.GetValue("Settings", "ToggleFleecaBlips", true);
			// The stored key is read as a Keys value, with F7 used when it is absent.
			inventoryKey = settings.GetValue("Settings", "InventoryKey", Keys.F7);

			// DumpsInventory setters ignore values of 0 or less, so a missing key or a stored 0
			// keeps the count already in memory instead of clearing it.
			dumpsInventory.SetDumps101(settings.GetValue<int>("Inventory", "Dumps101", 0));
			dumpsInventory.SetDumps201(settings.GetValue<int>("Inventory", "Dumps201", 0));

			dumpsInventory.SetClone101(settings.GetValue<int>("Inventory", "Clone101", 0));
			dumpsInventory.SetClone201(settings.GetValue<int>("Inventory", "Clone201", 0));

			chequesInventory.SetBlankCheques(settings.GetValue<int>("Inventory", "BlankCheques", 0));
			chequesInventory.SetFakeCheques(settings.GetValue<int>("Inventory", "FakeCheques", 0));
			chequesInventory.SetAccountNumbers(settings.GetValue<int>("Inventory", "AccountNumbers", 0));
			// The two flags are assigned directly, so unlike the counts a stored false does
			// overwrite them.
			chequesInventory.printerOwned = settings.GetValue<bool>("Inventory", "PrinterOwned", false);
			chequesInventory.contactUnlocked = settings.GetValue<bool>("Inventory", "ContactUnlocked", false);

			chequesInventory.SetFleecaLogs(settings.GetValue<int>("Inventory", "FleecaLogs", 0));
		}

		/// <summary>
		/// Both getters return what the last LoadInventory read, or the constructor values before
		/// any load.
		/// </summary>
		public Keys GetInventoryKey() => inventoryKey;

		public bool GetToggleFleecaBlips() => toggleFleecaBlips;
    }
}
