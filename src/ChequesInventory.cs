/*
 * Keeps the player's stock of blank cheques, account numbers, fake cheques and Fleeca logs, and
 * sells them for Game.Player.Money against per-item carry caps. It also sells two one-time
 * unlocks: a printer, which spawns a frozen printer prop, and a contact, which only sets a flag.
 * PrintCheques turns one account number plus one blank cheque into one fake cheque after a short
 * animation at the printer. CreateBlips, ShowBlips and HideBlips manage map markers for the six
 * bank coordinates. Reset clears the item counts and removes spawned world objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

namespace ScamV
{
    public class ChequesInventory
    {
        /// <summary>
        /// Item counts start at zero in the constructor and change only through the
        /// Get/Set/Add/Remove helpers and the Buy and Print methods.
        /// </summary>
        private int blankChequesCount;
        private int accountNumbersCount;
        private int fakeChequesCount;

        /// <summary>
        /// Caps are tested with a strict less-than, so with a cap of 3 a purchase or print is
        /// allowed at counts 0, 1 and 2 and refused at 3.
        /// </summary>
        public int maxBlankCheques = 3;
        public int maxFakeCheques = 3;
        public int maxAccountNumbers = 3;
        public int dailyChequesLimit = 3;
        public int chequesDeposited = 0;
        public int lastDay = -1;

        public bool printerOwned = false;
        /// <summary>
        /// BuyPrinter and CreateProp both use this position and rotation. frontPrinterPos and
        /// frontPrinterHeading place the player facing the prop while printing.
        /// </summary>
        public Vector3 printerPos = new Vector3(-112.68f, -11.0007f, 69.9326f);
        public Vector3 PrinterRot = new Vector3(0.00f, 0.00f, 70.8084f);
        public Prop printerProp;
        private Vector3 frontPrinterPos = new Vector3(-112.1535f, -11.24299f, 69.51965f);
        private float frontPrinterHeading = 109.2661f;
        /// <summary>
        /// Holds the hack_loop and hack_outro clips used by PrintCheques. It must be loaded before
        /// either clip is played.
        /// </summary>
        private string animDict = "anim@heists@humane_labs@emp@hack_door";

        private int priceBlank;
        private int priceAccountNumber;
        private int pricePrinter;

        /// <summary>
        /// Set only by BuyContact. Reset does not clear it.
        /// </summary>
        public bool contactUnlocked = false;
        private int priceContact;
        /// <summary>
        /// Filled by CreateBlips with one blip per blipCoords entry. ShowBlips and HideBlips only
        /// toggle the short-range flag, and Reset deletes the blips and empties the list.
        /// </summary>
        private List<Blip> fleecaBlips = new List<Blip>();
        private Vector3[] blipCoords = new Vector3[]
        {
            new Vector3(1175.243f, 2703.415f, 38.17275f),
            new Vector3(-1214.407f, -327.7232f, 37.72398f),
            new Vector3(-349.9889f, -46.79618f, 49.03679f),
            new Vector3(315.2036f, -275.8757f, 53.96558f),
            new Vector3(150.7646f, -1037.499f, 29.37257f),
            new Vector3(-2965.839f, 482.8452f, 15.69718f)
        };

        private int priceFleecaLog;
        private int fleecaLogsCount;

        /// <summary>
        /// Each price is the amount a Buy method subtracts from Game.Player.Money for one unit or
        /// unlock.
        /// </summary>
        public ChequesInventory()
        {
            blankChequesCount = 0;
            accountNumbersCount = 0;
            fakeChequesCount = 0;
            priceBlank = 5000;
            priceAccountNumber = 2000;
            pricePrinter = 10000;
            priceContact = 30000;
            priceFleecaLog = 15000;
            fleecaLogsCount = 0;
        }

        /// <summary>
        /// Blips start short-range, so they show only near the player until ShowBlips is called.
        /// After Reset the list is empty, and this must run again to bring them back.
        /// </summary>
        public void CreateBlips()
        {
            foreach(var blipCoord in blipCoords)
            {
                var blip = World.CreateBlip(blipCoord);
                blip.Sprite = (BlipSprite)434;
                blip.Color = BlipColor.Green;
                blip.Name = "Fleeca Bank";
                blip.IsShortRange = true;
                fleecaBlips.Add(blip);
            }
        }

        /// <summary>
        /// With short-range off, each blip shows on the map at any distance. HideBlips sets the
        /// flag back.
        /// </summary>
        public void ShowBlips()
        {
            foreach (var blip in fleecaBlips)
            {
                blip.IsShortRange = false;
            }
        }

        public void HideBlips()
        {
            foreach (var blip in fleecaBlips)
            {
                blip.IsShortRange = true;
            }
        }

        /// <summary>
        /// Respawns the printer, for example after Reset. It acts only when the printer is owned
        /// and no prop reference is held, so repeated calls do not stack props.
        /// </summary>
        public void CreateProp()
        {
            if (printerProp == null && printerOwned)
            {
                printerProp = World.CreateProp("v_res_printer", printerPos, PrinterRot, false, false);
                printerProp.IsPositionFrozen = true;
            }
        }

        /// <summary>
        /// The cap is checked before money, so a player at the cap gets the cap message even
        /// without funds. Example: count 2, cap 3, money 6000 gives money 1000 and count 3.
        /// </summary>
        public void BuyBlankCheques()
        {
            if (blankChequesCount < maxBlankCheques)
            {
                if (Game.Player.Money >= priceBlank)
                {
                    Game.Player.Money -= priceBlank;
                    AddBlankCheques(1);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                }
                else
                {
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                    Notification.PostTicker("~r~You don't have enough money", true, true);
                }
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker("~r~You can only carry " + maxBlankCheques + " Blank Cheques on you", true, true);
            }
        }

        /// <summary>
        /// Same flow as BuyBlankCheques, at 2000 per number and capped by maxAccountNumbers.
        /// </summary>
        public void BuyAccountNumbers()
        {
            if (accountNumbersCount < maxAccountNumbers)
            {
                if (Game.Player.Money >= priceAccountNumber)
                {
                    Game.Player.Money -= priceAccountNumber;
                    AddAccountNumbers(1);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                }
                else
                {
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                    Notification.PostTicker("~r~You don't have enough money", true, true);
                }
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker("~r~You can only have " + maxAccountNumbers + " Account Numbers on your laptop", true, true);
            }
        }

        /// <summary>
        /// Ownership and money are tested together. The failure text gives the ownership reason
        /// first, so an owner without funds is told the printer is already bought. On success the
        /// prop is spawned here directly, not through CreateProp.
        /// </summary>
        public void BuyPrinter()
        {
            if (!printerOwned && Game.Player.Money >= pricePrinter)
            {
                Game.Player.Money -= pricePrinter;
                printerOwned = true;
                printerProp = World.CreateProp("v_res_printer", printerPos, PrinterRot, false, false);
                printerProp.IsPositionFrozen = true;
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker(printerOwned ? "~r~You already bought the printer" : "~r~You don't have enough money", true, true);
            }
        }

        /// <summary>
        /// A one-time unlock: success only takes the money and sets the flag, with no sound or
        /// message.
        /// </summary>
        public void BuyContact()
        {
            if (!contactUnlocked && Game.Player.Money >= priceContact)
            {
                Game.Player.Money -= priceContact;
                contactUnlocked = true;
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker(contactUnlocked ? "~r~You already bought the Wire Contact" : "~r~You don't have enough money", true, true);
            }
        }

        /// <summary>
        /// Only money is checked and logs have no carry cap, so each 15000 buys one more log.
        /// </summary>
        public void BuyFleecaLogs()
        {
            if (Game.Player.Money >= priceFleecaLog)
            {
                Game.Player.Money -= priceFleecaLog;
                AddFleecaLogs(1);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker("~r~You don't have enough money", true, true);
            }
        }

        /// <summary>
        /// Printing needs one account number and one blank cheque and fewer than maxFakeCheques
        /// fake cheques. The player is frozen in front of the printer for about 3.25 seconds (750 ms
        /// of loop plus 2500 ms of outro), and only then are the items consumed and the fake cheque
        /// added.
        /// </summary>
        public void PrintCheques()
        {
            // If this fails, the else-if tests the cap first. With 3 fake cheques and no blank
            // cheques, the player sees the cap message, not the materials message.
            if (GetAccountNumbers() > 0 && GetBlankCheques() > 0 && GetFakeCheques() < maxFakeCheques)
            {
                // Script.Wait yields to the game every 10 ms while the dictionary streams in,
                // which keeps the game running during the load.
                Function.Call(Hash.REQUEST_ANIM_DICT, animDict);
                while(!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict))
                    Script.Wait(10);

                Notification.PostTicker("Printing ~b~Account Number~s~ on ~b~Blank Cheque~s~ ...", true, true);

                Function.Call(Hash.SET_PLAYER_INVISIBLE_LOCALLY, Game.Player.Handle, false, 2);
                // The player is moved to the spot in front of the printer and frozen, so the
                // animation lines up with the prop and cannot be walked out of.
                Game.Player.Character.Position = frontPrinterPos;
                Game.Player.Character.Heading = frontPrinterHeading;
                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ATM_WINDOW", "HUD_FRONTEND_DEFAULT_SOUNDSET", 0);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PS2A_MONEY_LOST", "PALETO_SCORE_2A_BANK_SS", 0);

                // The loop clip has no end time (-1). After 750 ms it is replaced by the outro,
                // which is timed to match the following wait.
                Game.Player.Character.Task.PlayAnimation(animDict, "hack_loop", 8.0f, -1, AnimationFlags.Loop);
                Script.Wait(750);
                Game.Player.Character.Task.PlayAnimation(animDict, "hack_outro", 8.0f, 2500, AnimationFlags.None);
                Script.Wait(2500);

                // These two calls undo the freeze and the visibility call made before the
                // animation.
                Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);
                Function.Call(Hash.SET_PLAYER_INVISIBLE_LOCALLY, Game.Player.Handle, true, 2);

                Notification.PostTicker("x1 ~g~Fake Cheque~s~ printed successfully!", true, true);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);

                // The Remove results are not checked because the opening condition guaranteed at
                // least one of each item.
                RemoveAccountNumbers(1);
                RemoveBlankCheques(1);
                AddFakeCheques(1);
            }
            else if (GetFakeCheques() >= maxFakeCheques)
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker("~r~You can only carry " + maxFakeCheques + " Fake Cheques on you", true, true);
            }
            else
            {
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);
                Notification.PostTicker("~r~You don't have enough Account Numbers or Blank Cheques", true, true);
            }
        }

        public int GetBlankCheques()
        {
            return blankChequesCount;
        }

        /// <summary>
        /// Zero or negative amounts are ignored, so Set cannot bring a count to zero. Reset writes
        /// the counts directly.
        /// </summary>
        public void SetBlankCheques(int amount)
        {
            if (amount > 0)
                blankChequesCount = amount;
        }

        /// <summary>
        /// Non-positive amounts are ignored, so Add can never lower the count.
        /// </summary>
        public void AddBlankCheques(int amount)
        {
            if (amount > 0)
                blankChequesCount += amount;
        }

        /// <summary>
        /// Returns false and leaves the count unchanged when amount is not positive or exceeds the
        /// stock. Example: count 1, remove 2 gives false and the count stays 1.
        /// </summary>
        public bool RemoveBlankCheques(int amount)
        {
            if (amount > 0)
                if (blankChequesCount >= amount)
                {
                    blankChequesCount -= amount;
                    return true;
                } else return false;
            else return false;
        }

        public int GetAccountNumbers()
        {
            return accountNumbersCount;
        }

        /// <summary>
        /// Same rule as SetBlankCheques: only positive amounts are stored.
        /// </summary>
        public void SetAccountNumbers(int amount)
        {
            if (amount > 0)
                accountNumbersCount = amount;
        }

        public void AddAccountNumbers(int amount)
        {
            if (amount > 0)
                accountNumbersCount += amount;
        }

        /// <summary>
        /// Same rules as RemoveBlankCheques, applied to account numbers.
        /// </summary>
        public bool RemoveAccountNumbers(int amount)
        {
            if (amount > 0)
                if (accountNumbersCount >= amount)
                {
                    accountNumbersCount -= amount;
                    return true;
                }
                else return false;
            else return false;
        }

        public int GetFakeCheques()
        {
            return fakeChequesCount;
        }

        /// <summary>
        /// Same rule as SetBlankCheques: only positive amounts are stored.
        /// </summary>
        public void SetFakeCheques(int amount)
        {
            if (amount > 0)
                fakeChequesCount = amount;
        }

        public void AddFakeCheques(int amount)
        {
            if (amount > 0)
                fakeChequesCount += amount;
        }

        /// <summary>
        /// Same rules as RemoveBlankCheques. The count is only lowered when enough fake cheques are
        /// held.
        /// </summary>
        public bool RemoveFakeCheques(int amount)
        {
            if (amount > 0)
                if (fakeChequesCount >= amount)
                {
                    fakeChequesCount -= amount;
                    return true;
                }
                else return false;
            else return false;
        }

        public int GetFleecaLogs()
        {
            return fleecaLogsCount;
        }

        /// <summary>
        /// Same rule as SetBlankCheques: only positive amounts are stored.
        /// </summary>
        public void SetFleecaLogs(int amount)
        {
            if (amount > 0)
                fleecaLogsCount = amount;
        }

        public void AddFleecaLogs(int amount)
        {
            if (amount > 0)
                fleecaLogsCount += amount;
        }

        /// <summary>
        /// Same rules as RemoveBlankCheques, applied to Fleeca logs.
        /// </summary>
        public bool RemoveFleecaLogs(int amount)
        {
            if (amount > 0)
                if (fleecaLogsCount >= amount)
                {
                    fleecaLogsCount -= amount;
                    return true;
                }
                else return false;
            else return false;
        }

        /// <summary>
        /// Clears the three cheque-related counts and removes blips and the printer prop.
        /// fleecaLogsCount, printerOwned and contactUnlocked keep their values.
        /// </summary>
        public void Reset()
        {
            blankChequesCount = 0;
            accountNumbersCount = 0;
            fakeChequesCount = 0;

            foreach (var blip in fleecaBlips)
            {
                // The null and Exists checks skip blips the game has already removed, so Delete
                // runs only on live handles.
                if (blip != null && blip.Exists())
                {
                    blip.Delete();
                }
            }
            // The list is emptied so a later CreateBlips builds fresh entries instead of keeping
            // deleted handles.
            fleecaBlips.Clear();
            
            // The existence check skips a prop the game has already removed before Delete is
            // called.
            if (printerProp != null && printerProp.Exists())
            {
                printerProp.Delete();
            }
            // The reference is dropped so a later CreateProp spawns the owned printer again.
            printerProp = null;
        }
    }
}
