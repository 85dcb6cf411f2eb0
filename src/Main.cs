/*
 * Runs a card-and-cheque fraud minigame inside the game. The constructor loads the saved inventory
 * through IniManager and builds the laptop, shop, printer, ATM and till menus. It ties each
 * purchase or use to DumpsInventory or ChequesInventory and then registers phone contacts plus the
 * tick, key and cleanup handlers. On each tick, onTick processes the shared menu pool, spawns the
 * laptop and printer props, measures the player's distance to laptop, printer, ATMs, tills and
 * bank pens, and opens or closes the matching menu. ATM and till use share one transactions
 * counter checked against a random maxTransactions. Inventory changes are usually followed by
 * UpdateInventoryText and iniManager.SaveInventory, so the on-screen list and the INI file stay in
 * step.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System.Windows.Forms;
using System.Collections.Generic;
using LemonUI;
using LemonUI.Menus;
using LemonUI.Scaleform;
using iFruitAddon2;

namespace ScamV {
    /// <summary>
    /// Script subclass: every menu, event hook and contact is set up in the constructor, before the
    /// first Tick is raised.
    /// </summary>
    public class Main : Script {
        /// <summary>
        /// One generator is shared by the transaction limits, the ATM, till and cheque payouts, the
        /// cheque failure roll and the displayed account number.
        /// </summary>
        private System.Random rand = new System.Random();
        /// <summary>
        /// Relative INI path handed to IniManager, which loads and saves the inventory and reads
        /// the inventory key and blip toggle.
        /// </summary>
        private string iniPath = "scripts\\ScamV.ini";
        private ScriptSettings settings;
        private WireTransfers wireTransfers;
        /// <summary>
        /// Default passed to IniManager at construction; the constructor then replaces it with the
        /// stored value before deciding whether to create the blips.
        /// </summary>
        private bool toggleFleecaBlips = true;
        private Laptop laptop = new Laptop();
        /// <summary>
        /// Door model searched for within 1.5 units of the player on every tick; a frozen match is
        /// unfrozen.
        /// </summary>
        private Model hideoutDoor = new Model("v_ilev_janitor_frontdoor");
        private DumpsInventory dumpsInventory = new DumpsInventory();
        private ChequesInventory chequesInventory = new ChequesInventory();
        private InventoryMenu inventoryMenu = new InventoryMenu();
        private NativeMenu menu;
        private NativeMenu dumpsMenu;
        private NativeMenu encodingMenu;
        private NativeMenu materialMenu;
        private NativeMenu printerMenu;
        private ObjectPool pool = new ObjectPool();
        private ATMMenu atmMenu = new ATMMenu();
        private RegisterMenu registerMenu = new RegisterMenu();
        /// <summary>
        /// Checked in list order by CheckATM; the loop stops at the first model that has a prop
        /// within range.
        /// </summary>
        private List<string> atmModels = new List<string> {
            "prop_atm_01",
            "prop_atm_02",
            "prop_atm_03",
            "prop_fleeca_atm"
        };
        /// <summary>
        /// Number of successful card uses allowed before the next attempt is treated as a reported
        /// card. It is drawn with Next(0, 11), so it ranges from 0 to 10; at 0 the very first use
        /// fails.
        /// </summary>
        private int maxTransactions;
        /// <summary>
        /// Set and cleared only by CheckATM; it gates the ATM prompt and closes the ATM menu when
        /// false.
        /// </summary>
        private bool isNearATM = false;
        private List<string> registerModels = new List<string> {
            "p_till_01_s",
            "prop_till_01"
        };
        /// <summary>
        /// Set and cleared only by CheckRegister, in the same way isNearATM is handled for ATMs.
        /// </summary>
        private bool isNearRegister = false;
        /// <summary>
        /// Set and cleared only by CheckBanker; while true, onTick shows the deposit prompt and
        /// handles the Context press.
        /// </summary>
        private bool isNearBankPen = false;
        /// <summary>
        /// Shared by the ATM and the till handlers, so uses at both count toward the same
        /// maxTransactions. It goes back to 0 only when a card is flagged.
        /// </summary>
        private int transactions = 0;
        private IniManager iniManager;
        private Keys inventoryKey;
        /// <summary>
        /// The ATM prop the withdraw handler positions the player against; CheckATM sets it to null
        /// when no ATM is in range.
        /// </summary>
        private Prop nearATMProp;
        /// <summary>
        /// Set by the first Cleanup call, so the later unload, exit or abort events return at once.
        /// </summary>
        private bool cleanedUp = false;
        /// <summary>
        /// Phone instance; its contacts list gets the material shop at startup and the wire contact
        /// once it is unlocked, and Update runs at the end of every tick.
        /// </summary>
        private readonly CustomiFruit _iFruit = new CustomiFruit();
        /// <summary>
        /// Phone contact whose Answered handler, set in the constructor, opens materialMenu.
        /// </summary>
        private iFruitContact materialShopContact = new iFruitContact("Material Shop") {
            DialTimeout = 3000,
            Active = true,
            Icon = ContactIcon.FleecaBank
        };

        /// <summary>
        /// Order matters here: IniManager must exist before WireTransfers receives it, and
        /// LoadInventory must run before the menu blocks read printerOwned and contactUnlocked to
        /// pick each item's enabled state and description.
        /// </summary>
        public Main() {
            iniManager = new IniManager(dumpsInventory, chequesInventory, settings, iniPath, toggleFleecaBlips);
            wireTransfers = new WireTransfers(dumpsInventory, chequesInventory, inventoryMenu, iniManager);
            iniManager.LoadInventory();
            inventoryKey = iniManager.GetInventoryKey();
            // From here on the stored blip setting decides whether CreateBlips runs further down.
            toggleFleecaBlips = iniManager.GetToggleFleecaBlips();
            UpdateInventoryText();
            // First limit for this session, again 0 to 10. It is redrawn each time a card gets
            // flagged.
            maxTransactions = rand.Next(0, 11);

            // Declared outside the menu block so the printer purchase handler in the material shop
            // block can enable it later.
            NativeItem accountsItem;

            // Laptop menus
            {
                menu = new NativeMenu("ScamV", "Laptop");
                dumpsMenu = new NativeMenu("ScamV", "Tor Market");
                encodingMenu = new NativeMenu("ScamV", "Encoding");
                materialMenu = new NativeMenu("ScamV", "Material Shop");
                printerMenu = new NativeMenu("ScamV", "Printer");
                // Clearing Banner on all five laptop-side menus leaves them drawn without a banner
                // graphic.
                menu.Banner = null;
                dumpsMenu.Banner = null;
                encodingMenu.Banner = null;
                materialMenu.Banner = null;
                printerMenu.Banner = null;

                // Laptop menu items
                {
                    // Main menu
                    var dumpsItem = new NativeItem("Tor Market", "Buy fresh ~b~Dumps~s~ and ~b~Account Numbers~s~.");
                    var inventoryItem = new NativeItem("Inventory", "Your inventory");
                    var encodingItem = new NativeItem("Create ~g~Clone Card~s~", "Encode ~g~Dumps~s~ on a ~g~Blank Card~s~.");
                    var logoutItem = new NativeItem("Logout");
                    // The inventory overlay is hidden when switching submenus, so the two are not
                    // drawn on top of each other.
                    dumpsItem.Activated += (sender, args) => { menu.Visible = false; inventoryMenu.menuShown = false; dumpsMenu.Visible = true; };

                    // Dumps menu
                    var dumpsTitle = new NativeItem("Dumps");
                    // Header rows are disabled so they can't be activated, but they still take an
                    // index in Items, which the handlers below rely on.
                    dumpsMenu.Add(dumpsTitle);
                    dumpsTitle.Enabled = false;
                    dumpsMenu.Add(new NativeItem("$100 - ~b~101 Dumps", "Use to swipe ~g~Gift Cards~s~ at any ~b~Stores~s~."));
                    dumpsMenu.Add(new NativeItem("$500 - ~b~201 Dumps", "Use to withdraw cash at ~b~ATMs~s~."));
                    var accountsTitle = new NativeItem("Accounts");
                    dumpsMenu.Add(accountsTitle);
                    accountsTitle.Enabled = false;
                    accountsItem = new NativeItem("$2000 - ~b~Account Numbers", "Use with ~b~Blank Cheques~s~ and ~b~Printer~s~ to print ~g~Fake Cheques~s~.");
                    dumpsMenu.Add(accountsItem);
                    // Reflects the loaded state only; the printer purchase handler in the material
                    // shop re-enables this item in the same session.
                    if (!chequesInventory.printerOwned) {
                        accountsItem.Description = "~r~You can't buy Account Numbers if you don't own the Printer.";
                        accountsItem.Enabled = false;
                    }
                    var logsTitle = new NativeItem("Bank Logs");
                    dumpsMenu.Add(logsTitle);
                    logsTitle.Enabled = false;
                    var fleecaItem = new NativeItem("$15000 - ~b~Fleeca Logs", "Call ZERO on your phone to get ~g~Wire Transfers~s~ from your ~b~Bank Logs~s~.");
                    dumpsMenu.Add(fleecaItem);
                    // Re-enabled through dumpsMenu.Items[6] by the wire contact purchase handler,
                    // so that index must keep pointing at this item.
                    if (!chequesInventory.contactUnlocked) {
                        fleecaItem.Description = "~r~You can't buy Bank Logs if you didn't buy the Wire Contact.";
                        fleecaItem.Enabled = false;
                    }
                    dumpsMenu.Add(new NativeItem("Return"));
                    // Indexes follow the insertion order above: 0 Dumps header, 1 the $100 item, 2
                    // the $500 item, 3 Accounts header, 4 account numbers, 5 Bank Logs header, 6
                    // Fleeca logs, 7 Return. Adding or reordering items shifts these handlers onto
                    // the wrong rows.
                    dumpsMenu.Items[1].Activated += (sender, args) => { dumpsInventory.BuyDumps(101); UpdateInventoryText(); iniManager.SaveInventory(); };
                    dumpsMenu.Items[2].Activated += (sender, args) => { dumpsInventory.BuyDumps(201); UpdateInventoryText(); iniManager.SaveInventory(); };
                    dumpsMenu.Items[4].Activated += (sender, args) => { chequesInventory.BuyAccountNumbers(); UpdateInventoryText(); iniManager.SaveInventory(); };
                    dumpsMenu.Items[6].Activated += (sender, args) => { chequesInventory.BuyFleecaLogs(); UpdateInventoryText(); iniManager.SaveInventory(); };
                    dumpsMenu.Items[7].Activated += (sender, args) => { dumpsMenu.Visible = false; menu.Visible = true; };

                    // Inventory menu
                    inventoryItem.Activated += (sender, args) => { if (!inventoryMenu.menuShown) inventoryMenu.menuShown = true; else inventoryMenu.menuShown = false; };

                    // Encoding menu
                    encodingItem.Activated += (sender, args) => { menu.Visible = false; inventoryMenu.menuShown = false; encodingMenu.Visible = true; };
                    encodingMenu.Add(new NativeItem("Encode ~g~101 Clone Card", "Encode your ~b~101 Dumps~s~ on a ~g~Blank Card"));
                    encodingMenu.Add(new NativeItem("Encode ~g~201 Clone Card", "Encode your ~b~201 Dumps~s~ on a ~g~Blank Card"));
                    encodingMenu.Add(new NativeItem("Return"));
                    // Items 0 and 1 pass the dump tier to CloneCard, which decides whether the
                    // needed dumps and blank card are there; the text refresh and save run either
                    // way.
                    encodingMenu.Items[0].Activated += (sender, args) => { dumpsInventory.CloneCard(101); UpdateInventoryText(); iniManager.SaveInventory(); };
                    encodingMenu.Items[1].Activated += (sender, args) => { dumpsInventory.CloneCard(201); UpdateInventoryText(); iniManager.SaveInventory(); };
                    encodingMenu.Items[2].Activated += (sender, args) => { encodingMenu.Visible = false; menu.Visible = true; };

                    // Logout
                    logoutItem.Activated += (sender, args) => { menu.Visible = false; inventoryMenu.menuShown = false; };

                    // Add to laptop menu
                    menu.Add(dumpsItem);
                    menu.Add(inventoryItem);
                    menu.Add(encodingItem);
                    menu.Add(logoutItem);
                }
            }

            // ATM and Register menus
            {
                {
                    // Initialize must run before Items is read. The handlers use Items[0] to
                    // withdraw and Items[2] to close; Items[1] gets no handler here.
                    atmMenu.Initialize();
                    atmMenu.menu.Items[0].Activated += (sender, args) => {
                        // Checks run in order: no wanted level, then at least one 201 clone card,
                        // then still under the transaction limit. Each failed check only shows an
                        // error and a sound.
                        if (Function.Call<int>(Hash.GET_PLAYER_WANTED_LEVEL, Game.Player.Handle) == 0) {
                            if (dumpsInventory.GetClone201Count() > 0) {
                                if (transactions < maxTransactions) {
                                    string enterAnim = "amb@prop_human_atm@male@enter";
                                    string idleAnim = "amb@prop_human_atm@male@idle_a";
                                    string exitAnim = "amb@prop_human_atm@male@exit";
                                    // Each animation dictionary is requested and then polled every
                                    // 10 ms until it is loaded. Script.Wait inside this handler
                                    // suspends the whole script, so onTick does not run while the
                                    // sequence plays.
                                    Function.Call(Hash.REQUEST_ANIM_DICT, enterAnim);
                                    while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, enterAnim)) Script.Wait(10);
                                    Function.Call(Hash.REQUEST_ANIM_DICT, idleAnim);
                                    while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, idleAnim)) Script.Wait(10);
                                    Function.Call(Hash.REQUEST_ANIM_DICT, exitAnim);
                                    while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, exitAnim)) Script.Wait(10);
                                    // nearATMProp is set by CheckATM only on the tick the player
                                    // first comes near an ATM, so it refers to the ATM found at
                                    // that moment.
                                    Vector3 atmPosition = nearATMProp.Position;
                                    Vector3 atmForwardVector = nearATMProp.ForwardVector;
                                    // The forward vector is negated, so the player is placed 0.75
                                    // units behind the prop's forward direction. For example, an
                                    // ATM at (10, 20, 30) with forward (0, 1, 0) gives a target of
                                    // (10, 19.25, 30).
                                    Vector3 offsetDirection = new Vector3(atmForwardVector.X * -1f, atmForwardVector.Y * -1f, atmForwardVector.Z * -1f);
                                    float offsetDistance = 0.75f;
                                    Vector3 targetPosition = atmPosition + offsetDirection * offsetDistance;
                                    Game.Player.Character.Position = targetPosition;
                                    Game.Player.Character.Heading = nearATMProp.Heading;
                                    // The player is frozen and loses control for the whole
                                    // sequence, 3000 + 3500 + 3750 = 10250 ms, and both are
                                    // restored after the payout.
                                    Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);
                                    Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 256);
                                    Game.Player.Character.Task.PlayAnimation(enterAnim, "enter", 12.0f, -1, AnimationFlags.None);
                                    Script.Wait(3000);
                                    Game.Player.Character.Task.PlayAnimation(idleAnim, "idle_c", 12.0f, -1, AnimationFlags.None);
                                    Script.Wait(3500);
                                    // Unlike the two earlier calls, the exit animation is given a
                                    // 3750 ms duration, matching the wait after it.
                                    Game.Player.Character.Task.PlayAnimation(exitAnim, "exit", 12.0f, 3750, AnimationFlags.None);
                                    Script.Wait(3750);
                                    // The card is consumed only after the animations, so the
                                    // inventory count stays unchanged until the player is
                                    // released.
                                    dumpsInventory.RemoveClone201(1);
                                    iniManager.SaveInventory();
                                    UpdateInventoryText();
                                    // Next(1, 3001) pays from $1 to $3000 inclusive.
                                    int amount = rand.Next(1, 3001);
                                    Game.Player.Money += amount;
                                    Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);
                                    Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 256);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                                    GTA.UI.Notification.PostTicker("~g~You withdrew $" + amount.ToString() + " successfully!~s~", true, true);
                                    transactions++;
                                } else {
                                    // Limit reached: the card is still consumed with no payout,
                                    // wanted level 2 is applied at once, and the counter and limit
                                    // start over.
                                    atmMenu.menu.Visible = false;
                                    dumpsInventory.RemoveClone201(1);
                                    iniManager.SaveInventory();
                                    UpdateInventoryText();
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                                    GTA.UI.Notification.PostTicker("~r~Card was reported stolen, the cops were called!", true, true);
                                    Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, 2, false);
                                    Function.Call(Hash.SET_PLAYER_WANTED_LEVEL_NOW, Game.Player.Handle, true);
                                    transactions = 0;
                                    maxTransactions = rand.Next(0, 11);
                                }
                            } else {
                                // No 201 clone card: nothing is consumed and the transaction
                                // counter is unchanged.
                                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                                GTA.UI.Notification.PostTicker("~r~You don't have any 201 Clone Cards", true, true);
                            }
                        } else {
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                            GTA.UI.Notification.PostTicker("~r~You can't withdraw cash while wanted by the cops", true, true);
                        }
                    };

                    // Items[2] only hides the menu; the tick loop also hides it when the player
                    // leaves the ATM.
                    atmMenu.menu.Items[2].Activated += (sender, args) => { atmMenu.menu.Visible = false; };
                }
                
                {
                    // Same checks as the ATM handler, but on 101 clone cards. Instead of moving
                    // and animating the player, it plays four PIN sounds and a confirm sound
                    // spread over 375 + 200 + 500 + 575 + 100 = 1750 ms.
                    registerMenu.Initialize();
                    registerMenu.menu.Items[0].Activated += (sender, args) => {
                        if (Function.Call<int>(Hash.GET_PLAYER_WANTED_LEVEL, Game.Player.Handle) == 0) {
                            if (dumpsInventory.GetClone101Count() > 0) {
                                if (transactions < maxTransactions) {
                                    Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);
                                    Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 2);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PIN_BUTTON", "ATM_SOUNDS", 0);
                                    Script.Wait(375);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PIN_BUTTON", "ATM_SOUNDS", 0);
                                    Script.Wait(200);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PIN_BUTTON", "ATM_SOUNDS", 0);
                                    Script.Wait(500);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PIN_BUTTON", "ATM_SOUNDS", 0);
                                    Script.Wait(575);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Pin_Good", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                                    Script.Wait(100);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Success", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                                    dumpsInventory.RemoveClone101(1);
                                    iniManager.SaveInventory();
                                    UpdateInventoryText();
                                    // Next(1, 601) yields $1 to $600 inclusive in gift card value,
                                    // added directly to the player's money.
                                    int amount = rand.Next(1, 601);
                                    Game.Player.Money += amount;
                                    Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);
                                    Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 2);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                                    GTA.UI.Notification.PostTicker("~g~You bought $" + amount.ToString() + " in Gift Cards successfully!~s~", true, true);
                                    transactions++;
                                } else {
                                    // Same failure outcome as at the ATM: card consumed, wanted
                                    // level 2, counter reset and a new limit drawn. Because the
                                    // counter is shared, earlier ATM uses also count toward
                                    // reaching this branch.
                                    registerMenu.menu.Visible = false;
                                    dumpsInventory.RemoveClone101(1);
                                    iniManager.SaveInventory();
                                    UpdateInventoryText();
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                                    GTA.UI.Notification.PostTicker("~r~Card was reported stolen, the cops were called!", true, true);
                                    Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, 2, false);
                                    Function.Call(Hash.SET_PLAYER_WANTED_LEVEL_NOW, Game.Player.Handle, true);
                                    transactions = 0;
                                    maxTransactions = rand.Next(0, 11);
                                }
                            } else {
                                // No 101 clone card: only the error sound and message, with the
                                // counter unchanged.
                                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 0);
                                GTA.UI.Notification.PostTicker("~r~You don't have any 101 Clone Cards", true, true);
                            }
                        } else {
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                            GTA.UI.Notification.PostTicker("~r~You can't buy Gift Cards while wanted by the cops", true, true);
                        }
                    };
                    
                    registerMenu.menu.Items[2].Activated += (sender, args) => { registerMenu.menu.Visible = false; };
                }
            }

            // Material Shop menu
            {
                // Starts with the no-printer text. The code below swaps it for the usage text when
                // a printer is already owned, and so does the printer purchase handler.
                var materialBlankItem = new NativeItem("$5000 - ~b~Blank Cheques", "~r~You can't buy Blank Cheques if you don't own the Printer");
                materialMenu.Add(materialBlankItem);
                if (!chequesInventory.printerOwned) materialBlankItem.Enabled = false;
                var materialPrinterItem = new NativeItem("$10000 - ~b~Printer", "Unlock the ~b~Printer~s~ to print ~g~Fake Cheques");
                materialMenu.Add(materialPrinterItem);
                // With the printer already owned, the printer item is locked and the blank cheque
                // item is opened, the reverse of the starting state.
                if (chequesInventory.printerOwned) {
                    materialPrinterItem.Description = "~r~You already bought the printer";
                    materialPrinterItem.Enabled = false;
                    materialBlankItem.Description = "Use with the ~b~Printer~s~ to print ~g~Fake Cheques";
                    materialBlankItem.Enabled = true;
                }
                // Unlocking it enables the Fleeca logs on the Tor Market and adds the wire contact
                // to the phone, as the purchase handler below shows.
                var materialContactItem = new NativeItem("$30000 - ~b~Wire Contact", "Unlock the contact to get ~g~Wire Transfers~s~\nUnlock the ~b~Bank Logs~s~ on Tor Market");
                materialMenu.Add(materialContactItem);
                if (chequesInventory.contactUnlocked) {
                    materialContactItem.Description = "Call ZERO on your phone for ~g~Wire Transfers~s~.\nMake sure to buy a ~b~Bank Log~s~ on Tor Market first.";
                    materialContactItem.Enabled = false;
                }
                materialMenu.Add(new NativeItem("Exit"));
                // The handler checks printerOwned again, so activating the item without a printer
                // does nothing at all, not even a save.
                materialMenu.Items[0].Activated += (sender, args) => { if (chequesInventory.printerOwned) { chequesInventory.BuyBlankCheques(); UpdateInventoryText(); iniManager.SaveInventory(); } };
                // BuyPrinter itself decides whether the purchase goes through. Afterwards
                // printerOwned is read to tell success apart, and only then are three items in two
                // menus updated. The save runs in both cases.
                materialMenu.Items[1].Activated += (sender, args) => { 
                    chequesInventory.BuyPrinter();
                    if (chequesInventory.printerOwned) {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PROPERTY_PURCHASE", "HUD_AWARDS", 0);
                        GTA.UI.Notification.PostTicker("~g~Printer bought successfully!", true, true);
                        materialBlankItem.Description = "Use with the ~b~Printer~s~ to print ~g~Fake Cheques";
                        materialBlankItem.Enabled = true;
                        materialPrinterItem.Description = "~r~You already have the printer";
                        materialPrinterItem.Enabled = false;
                        accountsItem.Description = "Use with ~b~Blank Cheques~s~ and ~b~Printer~s~ to print ~g~Fake Cheques";
                        accountsItem.Enabled = true;
                    }
                    iniManager.SaveInventory(); 
                };
                // Success is judged by contactUnlocked after BuyContact. On success the Fleeca
                // logs item at dumpsMenu index 6 is enabled and the wire contact joins the phone;
                // at startup the same contact is added further down when it was already unlocked.
                materialMenu.Items[2].Activated += (sender, args) => { 
                    chequesInventory.BuyContact();
                    if (chequesInventory.contactUnlocked) {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PROPERTY_PURCHASE", "HUD_AWARDS", 0);
                        GTA.UI.Notification.PostTicker("~g~Wire Contact bought successfully!", true, true);
                        materialContactItem.Description = "Call ZERO on your phone for ~g~Wire Transfers~s~.\nMake sure to buy a ~b~Bank Log~s~ on Tor Market first.";
                        materialContactItem.Enabled = false;
                        dumpsMenu.Items[6].Enabled = true;
                        dumpsMenu.Items[6].Description = "Call ZERO on your phone to get ~g~Wire Transfers~s~ from your ~b~Bank Logs~s~.";
                        _iFruit.Contacts.Add(wireTransfers.hackerContact);
                    }
                    iniManager.SaveInventory();
                };
                materialMenu.Items[3].Activated += (sender, args) => { materialMenu.Visible = false; };
            }

            // Printer menu
            {
                // PrintCheques works with account numbers and blank cheques kept in
                // chequesInventory; the text refresh and save run after every press.
                printerMenu.Add(new NativeItem("Print ~g~Fake Cheque", "Use an ~b~Account Number~s~ and a ~b~Blank Cheque~s~ to print a ~g~Fake Cheque"));
                printerMenu.Add(new NativeItem("Exit"));
                printerMenu.Items[0].Activated += (sender, args) => { chequesInventory.PrintCheques(); UpdateInventoryText(); iniManager.SaveInventory(); };
                printerMenu.Items[1].Activated += (sender, args) => { printerMenu.Visible = false; };
            }

            // Blips are created once at startup, and only if the stored toggle allows it.
            if (toggleFleecaBlips) {
                chequesInventory.CreateBlips();
            }

            // Only menus added to the pool are drawn and given input by pool.Process, and
            // pool.AreAnyVisible, used to keep two menus from opening at once, covers exactly
            // these seven.
            pool.Add(menu);
            pool.Add(dumpsMenu);
            pool.Add(encodingMenu);
            pool.Add(materialMenu);
            pool.Add(printerMenu);
            pool.Add(atmMenu.menu);
            pool.Add(registerMenu.menu);
            
            // The shop opens only if no pool menu is already visible. The phone is closed after
            // 1500 either way.
            materialShopContact.Answered += (contact) => {
                if (!pool.AreAnyVisible) {
                    inventoryMenu.menuShown = false;
                    materialMenu.Visible = true;
                }
                _iFruit.Close(1500);
            };
            _iFruit.Contacts.Add(materialShopContact);
            // WireTransfers gets the same pool and phone, so its own menus and contact share this
            // script's visibility checks and phone instance.
            wireTransfers.Start(pool, _iFruit);
            if (chequesInventory.contactUnlocked) {
                _iFruit.Contacts.Add(wireTransfers.hackerContact);
            }
            // Handlers are attached last, after every menu and contact they use has been built.
            Tick += onTick;
            KeyDown += onKeyDown;
            // Cleanup can be reached from several events. Only the first one runs it.
            AppDomain.CurrentDomain.DomainUnload += (_, __) => Cleanup();
            AppDomain.CurrentDomain.ProcessExit += (_, __) => Cleanup();
            Aborted += (_, __) => Cleanup();
            GTA.UI.Notification.PostTicker("~g~ScamV~s~ script loaded successfully", true, true);
        }

        /// <summary>
        /// Runs once per game frame. It updates the overlay, pool and wire transfers first, then
        /// handles props and proximity, the daily cheque reset and the bank pen, and finally the
        /// phone.
        /// </summary>
        private void onTick(object sender, EventArgs e) {
            inventoryMenu.Update();
            pool.Process();
            wireTransfers.Update(pool);

            // Laptop
            laptop.CreateProp();
            chequesInventory.CreateProp();
            Prop closestDoor = GTA.World.GetClosestProp(Game.Player.Character.Position, 1.5f, hideoutDoor);
            // A frozen door within 1.5 units of the player is unfrozen.
            if (closestDoor != null && closestDoor.IsPositionFrozen) {
                closestDoor.IsPositionFrozen = false;
            }
            // The prompt and the Context press only count within 1.5 units of laptopPos and when
            // no other menu or the overlay is open.
            if (laptop.laptopProp != null && Game.Player.Character.Position.DistanceTo(laptop.laptopPos) < 1.5f) {
                if (!pool.AreAnyVisible && !inventoryMenu.menuShown) DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to login");
                if (Game.IsControlJustPressed(GTA.Control.Context)) {
                    if (!pool.AreAnyVisible && !inventoryMenu.menuShown) {
                        menu.Visible = true;
                    }
                }
            } else if (menu.Visible || dumpsMenu.Visible || encodingMenu.Visible) {
                menu.Visible = false;
                dumpsMenu.Visible = false;
                encodingMenu.Visible = false;
            }
            // The printer also requires printerOwned, so there is no prompt near an unpurchased
            // printer even if its prop exists.
            if (chequesInventory.printerProp != null && chequesInventory.printerOwned && Game.Player.Character.Position.DistanceTo(chequesInventory.printerPos) < 1.5f) {
                if (!pool.AreAnyVisible && !inventoryMenu.menuShown) DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to print");
                if (Game.IsControlJustPressed(GTA.Control.Context)) {
                    if (!pool.AreAnyVisible && !inventoryMenu.menuShown) {
                        printerMenu.Visible = true;
                    }
                }
            } else if (printerMenu.Visible) {
                printerMenu.Visible = false;
            }

            // ATMs and registers
            CheckATM();
            if (Game.IsControlJustPressed(GTA.Control.PhoneDown) && isNearATM) {
                if (!pool.AreAnyVisible && !inventoryMenu.menuShown) {
                    atmMenu.menu.Visible = true;
                }
            }
            // The ATM menu is closed as soon as the player is no longer near an ATM.
            if (!isNearATM) {
                if (atmMenu.menu.Visible) {
                    atmMenu.menu.Visible = false;
                }
            }
            // Same pattern for tills; there is no prop to record, only the flag.
            CheckRegister();
            if (Game.IsControlJustPressed(GTA.Control.PhoneDown) && isNearRegister) {
                if (!pool.AreAnyVisible && !inventoryMenu.menuShown) {
                    registerMenu.menu.Visible = true;
                }
            }
            if (!isNearRegister) {
                if (registerMenu.menu.Visible) {
                    registerMenu.menu.Visible = false;
                }
            }

            // Banker
            int currentDay = GTA.Chrono.GameClock.Day;
            if (currentDay != chequesInventory.lastDay) {
                chequesInventory.lastDay = currentDay;
                chequesInventory.chequesDeposited = 0;
                DisplayPhoneNotification("CHAR_BANK_FLEECA", "FLEECA BANK", "Limit reset", "Your daily deposit limit is reset, you can deposit ~g~Cheques~s~!");
            }
            // The flag is refreshed before use. The prompt appears every frame near a pen, even
            // while wanted, and only the press is gated.
            CheckBanker();
            if (isNearBankPen) {
                DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to deposit a ~g~Fake Cheque");
                if (Game.IsControlJustPressed(GTA.Control.Context) && Function.Call<int>(Hash.GET_PLAYER_WANTED_LEVEL, Game.Player.Handle) == 0) {
                    // Checks run in order: under the daily limit, then at least one fake cheque.
                    if (chequesInventory.chequesDeposited < chequesInventory.dailyChequesLimit) {
                        if (chequesInventory.GetFakeCheques() > 0) {
                            // Next(0, 100) gives 0 to 99, so values 0 to 29 fail, a 30% chance.
                            // For example, 29 brings the police and 30 pays out.
                            int chance = rand.Next(0, 100);
                            if (chance < 30) {
                                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);
                                Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 2);
                                GTA.UI.Notification.PostTicker("Depositing ~g~Fake Cheque~s~ ...", true, true);
                                Script.Wait(3500);
                                // A failed deposit still consumes the cheque and counts toward the
                                // daily limit, then applies wanted level 3.
                                chequesInventory.RemoveFakeCheques(1);
                                UpdateInventoryText();
                                chequesInventory.chequesDeposited++;
                                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);
                                Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 2);
                                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                                Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, 3, false);
                                Function.Call(Hash.SET_PLAYER_WANTED_LEVEL_NOW, Game.Player.Handle, true);
                                GTA.UI.Notification.PostTicker("~r~Your cheque looks too suspicious, the cops were called!", true, true);
                                iniManager.SaveInventory();
                            } else {
                                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);
                                Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 2);
                                GTA.UI.Notification.PostTicker("Depositing ~g~Fake Cheque~s~ ...", true, true);
                                Script.Wait(3500);
                                chequesInventory.RemoveFakeCheques(1);
                                // Next(12000, 22001) pays from $12000 to $22000 inclusive.
                                int amount = rand.Next(12000, 22001);
                                Game.Player.Money += amount;
                                UpdateInventoryText();
                                chequesInventory.chequesDeposited++;
                                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);
                                Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 2);
                                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                                // The account number is a random value from 1111 to 9999, used
                                // only in the message.
                                int accountNumber = rand.Next(1111, 10000);
                                GTA.UI.Notification.PostTicker("Deposited ~g~Fake Cheque~s~ successfully! \n~b~Account Number~s~ : " + accountNumber.ToString() + "\nCash withdrawn : $" + amount.ToString(), true, true);
                                iniManager.SaveInventory();
                            }
                        } else if (chequesInventory.GetFakeCheques() == 0) {
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                            GTA.UI.Notification.PostTicker("~r~You don't have any Fake Cheques to deposit.", true, true);
                        }
                    } else {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                        // Shown once chequesDeposited reaches dailyChequesLimit; both successful
                        // and failed deposits raise it.
                        GTA.UI.Notification.PostTicker("~r~You already tried to deposit " + chequesInventory.chequesDeposited.ToString() + " Fake Cheques today, wait until midnight.", true, true);
                    }
                } else if (Game.IsControlJustPressed(GTA.Control.Context) && Function.Call<int>(Hash.GET_PLAYER_WANTED_LEVEL, Game.Player.Handle) > 0) {
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                    GTA.UI.Notification.PostTicker("~r~You can't deposit Fake Cheques while wanted by the cops.", true, true);
                }
            }

            // The phone is updated last, after any menu this tick opened.
            _iFruit.Update();
        }

        /// <summary>
        /// Key events are forwarded. The inventory toggle compares against the key read from the
        /// INI in the constructor.
        /// </summary>
        private void onKeyDown(object sender, KeyEventArgs e) {
            inventoryMenu.KeyDown(e, inventoryKey);
            wireTransfers.KeyDown(e);
        }

        /// <summary>
        /// The help text shows for this frame only, so callers must call it on every tick while the
        /// prompt should stay.
        /// </summary>
        private void DisplayHelpTextThisFrame(string text) {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 1, -1);
        }

        /// <summary>
        /// Plays a phone sound and posts a feed message with the given icon used as both texture
        /// dictionary and name. The integer returned by the native is discarded.
        /// </summary>
        private void DisplayPhoneNotification(string contactIcon, string title, string subtitle, string message) {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Menu_Accept", "Phone_SoundSet_Default", 0);
            Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
            Function.Call<int>(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, contactIcon, contactIcon, true, 0, title, subtitle);
        }

        // Update inventory text
        private void UpdateInventoryText() {
            inventoryMenu.UpdateText(dumpsInventory, chequesInventory);
        }

        /// <summary>
        /// Models are tried in list order, and each one without a prop in range clears the flag and
        /// nearATMProp. So when the match is a later model, the flag goes false and then true again
        /// within one call and nearATMProp is reassigned; a match on the first model keeps the prop
        /// set earlier.
        /// </summary>
        private void CheckATM() {
            foreach (string modelName in atmModels) {
                Model tempModel = new Model(modelName);
                Prop closestATM = GTA.World.GetClosestProp(Game.Player.Character.Position, 1.5f, tempModel);
                // Exists guards against a prop handle that was returned but is no longer valid.
                if (closestATM != null && closestATM.Exists()) {
                    // nearATMProp is set only on the change to near, so moving from one ATM
                    // straight to another within range keeps the first prop.
                    if (!isNearATM) {
                        isNearATM = true;
                        nearATMProp = closestATM;
                    }
                    break;
                } else {
                    if (isNearATM) {
                        isNearATM = false;
                        nearATMProp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same pass as CheckATM: an earlier model that finds nothing clears the flag, and a later
        /// match sets it again before the loop breaks.
        /// </summary>
        private void CheckRegister() {
            foreach (string modelName in registerModels) {
                Model tempModel = new Model(modelName);
                Prop closestRegister = GTA.World.GetClosestProp(Game.Player.Character.Position, 1.5f, tempModel);
                if (closestRegister != null && closestRegister.Exists()) {
                    if (!isNearRegister) isNearRegister = true;
                    break;
                } else {
                    if (isNearRegister) isNearRegister = false;
                }
            }
        }

        /// <summary>
        /// Only one model is searched, so a single lookup per tick decides isNearBankPen.
        /// </summary>
        private void CheckBanker() {
            Model bankerModel = new Model("v_corp_bank_pen");
            Prop closestBanker = GTA.World.GetClosestProp(Game.Player.Character.Position, 1.5f, bankerModel);
            if (closestBanker != null && closestBanker.Exists()) {
                if (!isNearBankPen) isNearBankPen = true;
            } else {
                if (isNearBankPen) isNearBankPen = false;
            }
        }

        /// <summary>
        /// The inventory is saved before chequesInventory.Reset, so the saved file keeps the state
        /// from before the reset. It runs once: a second run would save the counts that Reset
        /// cleared.
        /// </summary>
        private void Cleanup() {
            if (cleanedUp) return;
            cleanedUp = true;
            // Laptop cleanup comes first, then the save and the reset in the order the summary
            // needs, and the wire transfer cleanup last.
            laptop.Cleanup();
            iniManager.SaveInventory();
            chequesInventory.Reset();
            wireTransfers.Cleanup();
            GTA.UI.Notification.PostTicker("Cleaned up ~g~ScamV~s~ script", true, true);
        }
    }
}
