/*
 * Runs a phone-driven money-mule job as a state machine kept in jobIndex. Answering the hacker
 * contact between in-game hours 7 and 16 spends one bank log from chequesInventory, spawns a mule
 * ped at one of ten fixed spots and marks him with a blip. Update, called each tick, advances
 * jobIndex through 0 (reach the mule), 5 (mule joined the player's group), 10 (mule aboard, drive
 * to a bank), 20 (mule walks in), 30 (withdrawal done, mule reboards) and 40 (return him to his
 * spawn point for 85% of the take); -1 means idle. MoneyMuleUpdate runs first in every active
 * state and can itself move the state forward or end the job when the mule dies, while Payout
 * rolls the outcome at the bank. Each failure path releases the ped and returns jobIndex to -1.
 */
using GTA;
using GTA.Chrono;
using GTA.Math;
using GTA.Native;
using iFruitAddon2;
using LemonUI;
using LemonUI.Menus;
using LemonUI.Scaleform;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static LemonUI.Elements.ScaledText;
using UI = GTA.UI;

namespace ScamV
{
    /// <summary>
    /// Holds the state for one mule at a time: a single npcPed, npcBlip and payoutAmount, which is
    /// why the call handler starts a new job only when jobIndex is back at -1.
    /// </summary>
    internal class WireTransfers
    {

        /// <summary>
        /// Shared generator for the spawn spot and for both rolls in Payout.
        /// </summary>
        private Random rand = new Random();
        private Model npcPedModel = (PedHash)2120901815;
        /// <summary>
        /// The current mule. Failure paths set it to null, while the success path deletes the ped
        /// but keeps the reference, which SpawnMoneyMule allows for by also checking Exists().
        /// </summary>
        private Ped npcPed;
        /// <summary>
        /// Spawn points keyed by world position, with the heading the mule faces there;
        /// SpawnMoneyMule picks one at random and the same point becomes the drop-off in states 30
        /// and 40.
        /// </summary>
        private Dictionary<Vector3, float> npcPedsPositions = new Dictionary<Vector3, float>
        {
            { new Vector3(38.06197f, -71.46826f, 62.58072f), 72.11447f },
            { new Vector3(-106.0521f, 33.0898f, 70.43472f), 65.96536f },
            { new Vector3(102.3424f, 175.9511f, 103.7185f), 163.0655f },
            { new Vector3(642.0945f, 260.4311f, 102.2956f), 60.96054f },
            { new Vector3(-451.1615f, 395.5699f, 103.7742f), 88.32061f },
            { new Vector3(-930.1081f, 19.1114f, 47.32583f), 222.2997f },
            { new Vector3(-1478.071f, -519.2058f, 33.72015f), 48.12989f },
            { new Vector3(-990.9617f, -1103.589f, 1.150311f), 206.8387f },
            { new Vector3(138.1479f, -1639.344f, 28.30129f), 26.55277f },
            { new Vector3(1322.799f, -1559.818f, 50.2338f), 136.0836f }
        };
        /// <summary>
        /// Kept after spawning because states 30 and 40 send the player and the mule back to this
        /// point.
        /// </summary>
        private Vector3 npcPedPos ;
        private float npcPedHeading ;
        /// <summary>
        /// False from SpawnMoneyMule until InitEntities has applied its one-time setup to the new
        /// ped.
        /// </summary>
        private bool npcPedSpawned = false;

        /// <summary>
        /// Walk target and facing inside the chosen bank, copied from fleecaBanks in state 10 and
        /// read in state 20.
        /// </summary>
        private Vector3 npcFleecaPos = new Vector3(0f, 0f, 0f);
        private float npcFleecaHeading = 0f;

        /// <summary>
        /// Marks the mule, and from state 30 the drop-off point; while not null it is reused across
        /// jobs rather than recreated.
        /// </summary>
        private Blip npcBlip;

        /// <summary>
        /// Per bank: Item1 is where the player must stop (within 5 m), Item2 where the mule walks
        /// inside, Item3 his heading there. The keys are only iterated, never looked up.
        /// </summary>
        private Dictionary<string, (Vector3, Vector3, float)> fleecaBanks = new Dictionary<string, (Vector3, Vector3, float)>
        {
            { "fleeca1", (new Vector3(317.968f, -268.9191f, 53.44576f), new Vector3(314.1254f, -278.7683f, 54.17077f), 162.6196f) },
            { "fleeca2", (new Vector3(-344.013f, -30.33051f, 46.97094f), new Vector3(-351.0505f, -49.70692f, 49.04256f), 161.1331f) },
            { "fleeca3", (new Vector3(153.3307f, -1031.123f, 28.82147f), new Vector3(149.9359f, -1040.335f, 29.37408f), 156.5277f) },
            { "fleeca4", (new Vector3(-1218.725f, -318.3555f, 37.17772f), new Vector3(-1212.919f, -330.5095f, 37.78703f), 205.0484f) },
            { "fleeca5", (new Vector3(-2973.059f, 483.7308f, 14.9037f), new Vector3(-2962.866f, 482.7467f, 15.7031f), 265.8669f) },
            { "fleeca6", (new Vector3(1174.584f, 2696.944f, 37.52198f), new Vector3(1175.069f, 2706.565f, 38.09402f), 2.379105f) }
        };

        //  Inventories
        private DumpsInventory dumpsInventory;
        /// <summary>
        /// Bank logs are spent from here, and this inventory also shows and hides the bank blips
        /// during the job.
        /// </summary>
        private ChequesInventory chequesInventory;
        private InventoryMenu inventoryMenu;

        //  Ini manager
        private IniManager iniManager;
        private void LoadIni()
        {

        }

        private void SaveIni()
        {

        }

        /// <summary>
        /// -1 is idle; 0, 5, 10, 20, 30 and 40 are the states handled in Update. Both the call
        /// handler and MoneyMuleUpdate write it.
        /// </summary>
        public int jobIndex = -1;
        /// <summary>
        /// Gross amount set by a successful Payout, paid at 85% when the mule is dropped off and
        /// then reset to 0 so it pays once.
        /// </summary>
        private int payoutAmount = 0;

        /// <summary>
        /// Only stores the shared inventories and the ini manager; no ped or blip exists until a
        /// call is answered.
        /// </summary>
        public WireTransfers(DumpsInventory _dumpsInventory, ChequesInventory _chequesInventory, InventoryMenu _inventoryMenu, IniManager _iniManager)
        {
            dumpsInventory = _dumpsInventory;
            chequesInventory = _chequesInventory;
            inventoryMenu = _inventoryMenu;
            iniManager = _iniManager;
        }

        /// <summary>
        /// Phone instance owned by this class and ticked at the end of Update; the call handler
        /// closes the iFruit passed to Start instead.
        /// </summary>
        private readonly CustomiFruit _iFruit = new CustomiFruit();
        /// <summary>
        /// Its Answered event, hooked in Start, is the only place in this class where a job begins.
        /// </summary>
        public iFruitContact hackerContact = new iFruitContact("ZERO")
        {
            DialTimeout = 3000,
            Active = true,
            Icon = ContactIcon.Human,
        };
        private readonly ObjectPool _pool = new ObjectPool();
        /// <summary>
        /// Banner shown after a completed job; Update hides it once messageEndTime passes.
        /// </summary>
        public BigMessage successMessage = new BigMessage("Wire Successful", "Money mule kept 5% for himself and sent 10% to ZERO")
        {
            TextColor = 30,
            BackgroundColor = 18,
            Type = MessageType.Customizable
        };
        /// <summary>
        /// MinValue means no deadline is pending, and the hide check in Update also requires the
        /// banner to be visible.
        /// </summary>
        DateTime messageEndTime = DateTime.MinValue;
        /// <summary>
        /// Adds the banner to the given pool and registers the call handler that starts, cancels or
        /// hints at the job.
        /// </summary>
        public void Start(ObjectPool pool, CustomiFruit iFruit)
        {
            pool.Add(successMessage);

            // Checks run in order: bank hours, at least one bank log, job state, then wanted
            // level. The log check comes before the state check, so a caller with no logs left
            // gets the buy-a-log message even mid-job.
            hackerContact.Answered += contact =>
            {
                // Hours 7 through 15 pass, so 15:59 is open and 16:00 is closed.
                if (GameClock.Hour >= 7 && GameClock.Hour < 16)
                {
                    if (chequesInventory.GetFleecaLogs() > 0)
                    {
                        // Only an idle job starts a new one; otherwise the call cancels state 0,
                        // repeats the hint in state 10, and does nothing in the other states.
                        if (jobIndex == -1)
                        {
                            //  0 wanted level
                            if (Function.Call<int>(Hash.GET_PLAYER_WANTED_LEVEL, Game.Player.Handle) == 0)
                            {
                                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "Yo I found a ~o~money mule~s~, sending you his ~y~location~s~ right now.");

                                // SpawnMoneyMule creates or moves npcBlip, so the blip can only be
                                // styled after this call.
                                SpawnMoneyMule();
                                if (npcBlip.Exists())
                                {
                                    npcBlip.Sprite = BlipSprite.Friend;
                                    npcBlip.Color = (BlipColor)66;
                                    npcBlip.Name = "Money Mule";
                                    npcBlip.ShowRoute = true;
                                    npcBlip.Alpha = 255;
                                }
                                // The log is spent only once the mule is spawned, and
                                // SaveInventory is called right away with the reduced count.
                                chequesInventory.RemoveFleecaLogs(1);
                                inventoryMenu.UpdateText(dumpsInventory, chequesInventory);
                                iniManager.SaveInventory();

                                jobIndex = 0; //  You got the log for the money mule, go to the money mule's location

                            } else
                            {
                                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Lose cops", "Lose the cops before calling me again.");
                            }
                        } else
                        {
                            //  If failed the first wire transfer
                            if (jobIndex == 0)
                            {
                                // Calling again before reaching the mule cancels the job; the log
                                // spent when it started is not returned.
                                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You got other shit to do? Bro I was already in the log... Be ready next time you call me.");
                                npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                                npcPed = null;                  //  Reset npcPed to null
                                // The blip is hidden and deleted, and its reference dropped.
                                npcBlip.ShowRoute = false;
                                npcBlip.Alpha = 0;
                                npcBlip.Delete();
                                npcBlip = null;
                                jobIndex = -1;
                            }

                            // A call in state 10 only repeats the instruction; the job keeps
                            // running.
                            if (jobIndex == 10)
                            {
                                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "Bring him to a ~y~Fleeca Bank~s~ so he can withdraw as fast as possible.");
                            }
                        }
                    } else
                    {
                        DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank log", "Buy a ~b~Bank Log~s~ first so I can work on it. Call me back when you have one.");
                    }
                } else
                {
                    DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank closed", "Yo I don't do wire transfers when the bank is closed. Call back between 7AM - 4PM.");
                }
                // Runs on every branch, so the phone closes after any answered call.
                iFruit.Close(1000);
            };


        }

        /// <summary>
        /// Called each tick: hides an expired banner, runs the handler for the current jobIndex,
        /// then applies one-time ped setup and ticks the class's phone.
        /// </summary>
        public void Update(ObjectPool pool)
        {
            if (DateTime.Now > messageEndTime && successMessage.Visible)
            {
                successMessage.Visible = false;
            }

            // Only one state runs per tick; a state set partway through this tick is handled from
            // the next one.
            switch (jobIndex)
            {
                //  Go pick up money mule
                case 0:
                    // MoneyMuleUpdate moves the job to 5 when the player gets within 10 m, or
                    // honks from a vehicle within 16 m.
                    MoneyMuleUpdate();

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        // Subtitles posted here last 100 ms and are re-posted each tick, so they
                        // stay up only while the state and condition hold.
                        UI.Screen.ShowSubtitle("Go pick up the ~o~money mule~s~ at the ~y~location~s~.", 100);
                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }
                    break;

                //  Wait for player to bring pick him up
                case 5:
                    MoneyMuleUpdate();
                    if (npcPed == null) break;    //  The mule died, MoneyMuleUpdate ended the job

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        // The 75 m leash is checked only while the player is in a vehicle; on foot
                        // the job just waits with the need-a-car hint, however far from the mule.
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 75f)
                        {
                            // Puts the mule back in the player's group if he has left it;
                            // MoneyMuleUpdate made the first join.
                            if (Function.Call<int>(Hash.GET_PED_GROUP_INDEX, npcPed) != Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character))
                            {
                                Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                                int playerGroup = Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character);
                                Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, npcPed, playerGroup);
                                Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, npcPed, true);
                            }

                            UI.Screen.ShowSubtitle("Wait for the ~o~money mule~s~.", 100);
                        } else
                        {
                            // Leaving the mule beyond 75 m fails the job: the ped is released, the
                            // blip removed, the bank blips hidden and the state returned to idle.
                            // The same block repeats in states 10, 20, 30 and 40.
                            UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                            UI.Screen.ShowSubtitle("You left the ~o~money mule~s~, ZERO is pissed.", 5000);
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You left the mule? We lost the money and the log is fried, good job!");
                            npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                            npcPed = null;                  //  Reset npcPed to null
                            npcBlip.ShowRoute = false;
                            npcBlip.Alpha = 0;
                            npcBlip.Delete();
                            npcBlip = null;
                            chequesInventory.HideBlips();
                            jobIndex = -1;
                        }
                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }

                    break;

                // Go to a bank
                case 10:
                    MoneyMuleUpdate();
                    if (npcPed == null) break;    //  The mule died, MoneyMuleUpdate ended the job

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        UI.Screen.ShowSubtitle("Drive to any open ~y~Fleeca Bank~s~.", 100);

                        // Bank blips are shown on every tick of this state and hidden by each path
                        // that ends the job from here on.
                        chequesInventory.ShowBlips();

                        // Banks are tested only while the mule is within 75 m, and the player must
                        // stop within 5 m of a bank's Item1 point.
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 75f)
                        {
                            foreach (var bank in fleecaBanks)
                            {
                                // The jobIndex test keeps later banks from matching once a press
                                // has moved the job to 20 inside this loop.
                                if (Game.Player.Character.Position.DistanceTo(bank.Value.Item1) < 5f && jobIndex == 10)
                                {
                                    // The chosen bank's interior point and heading are stored
                                    // because state 20 has no other record of which bank was used.
                                    npcFleecaPos = bank.Value.Item2;
                                    npcFleecaHeading = bank.Value.Item3;

                                    DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to send the ~o~money mule~s~ inside.");

                                    // The press counts only on a tick when the player is also
                                    // within range of a bank.
                                    if (Game.IsControlJustPressed(GTA.Control.Context))
                                    {
                                        // The mule walks in while still a group member;
                                        // Script.Wait pauses this script for 500 ms before the
                                        // state changes.
                                        npcPed.Task.FollowNavMeshTo(npcFleecaPos);
                                        Script.Wait(500);
                                        jobIndex = 20;
                                    }
                                }
                            }
                        }
                        else
                        {
                            UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                            UI.Screen.ShowSubtitle("You left the ~o~money mule~s~, ZERO is pissed.", 5000);
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You left the mule? We lost the money and the log is fried, good job!");
                            npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                            npcPed = null;                  //  Reset npcPed to null
                            npcBlip.ShowRoute = false;
                            npcBlip.Alpha = 0;
                            npcBlip.Delete();
                            npcBlip = null;
                            chequesInventory.HideBlips();
                            jobIndex = -1;
                        }
                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }

                    break;

                // Wait until he get inside fleeca

                case 20:

                    MoneyMuleUpdate();
                    if (npcPed == null) break;    //  The mule died, MoneyMuleUpdate ended the job

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        //  Near player
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 75f)
                        {
                            UI.Screen.ShowSubtitle("Wait for the ~o~money mule~s~.", 100);

                            // Arrival means within 1 m of the interior point. The mule then stands
                            // facing the stored heading, and the 5 s wait pauses this whole
                            // script, including its subtitles and checks.
                            if (npcPed.Position.DistanceTo(npcFleecaPos) < 1f)
                            {
                                npcPed.Task.StandStill(-1);
                                npcPed.Heading = npcFleecaHeading;
                                Script.Wait(5000);
                                // Clears the stand-still task before Payout, so the mule can take
                                // the flee task or rejoin the group.
                                Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                                // Payout nulls npcPed on a failed roll, and the job is over.
                                Payout();
                                if (npcPed == null) break;
                                // Reached only on success, where Payout has already set state 30;
                                // rejoining the group lets the mule follow the player back to the
                                // car.
                                int playerGroup = Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character);
                                Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, npcPed, playerGroup);
                                Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, npcPed, true);
                            }
                        } else
                        {
                            UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                            UI.Screen.ShowSubtitle("You left the ~o~money mule~s~, ZERO is pissed.", 5000);
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You left the mule? We lost the money and the log is fried, good job!");
                            npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                            npcPed = null;                  //  Reset npcPed to null
                            npcBlip.ShowRoute = false;
                            npcBlip.Alpha = 0;
                            npcBlip.Delete();
                            npcBlip = null;
                            chequesInventory.HideBlips();
                            jobIndex = -1;
                        }
                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }

                    break;

                //  Wait for the mule to enter the vehicle
                case 30:

                    MoneyMuleUpdate();
                    if (npcPed == null) break;    //  The mule died, MoneyMuleUpdate ended the job

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        //  Near player
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 75f)
                        {
                            // The mule must be seated in the player's current vehicle, not just in
                            // any vehicle.
                            if (npcPed.IsSittingInVehicle() && npcPed.CurrentVehicle == Game.Player.Character.CurrentVehicle)
                            {
                                Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, Game.Player.Character, "POOL_PLAYER_WINS", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                                // The same blip now marks the mule's spawn point as the drop-off,
                                // with a route to it.
                                npcBlip.Sprite = BlipSprite.Standard;
                                npcBlip.Color = (BlipColor)66;
                                npcBlip.Name = "Location";
                                npcBlip.Position = npcPedPos;
                                npcBlip.Alpha = 255;
                                npcBlip.ShowRoute = true;
                                jobIndex = 40;
                            }
                            else
                            {
                                UI.Screen.ShowSubtitle("Wait for the ~o~money mule~s~.", 100);
                            }

                        } else
                        {
                            UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                            UI.Screen.ShowSubtitle("You left the ~o~money mule~s~, ZERO is pissed.", 5000);
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You left the mule? We lost the money and the log is fried, good job!");
                            npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                            npcPed = null;                  //  Reset npcPed to null
                            npcBlip.ShowRoute = false;
                            npcBlip.Alpha = 0;
                            npcBlip.Delete();
                            npcBlip = null;
                            chequesInventory.HideBlips();
                            jobIndex = -1;
                        }

                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }

                    break;

                //  Bring him back
                case 40:

                    MoneyMuleUpdate();
                    if (npcPed == null) break;    //  The mule died, MoneyMuleUpdate ended the job

                    //  If player is in a vehicle
                    if (Game.Player.Character.IsInVehicle())
                    {
                        // This subtitle shows only while the mule is seated, but the leash and
                        // drop-off checks below run either way.
                        if (npcPed.IsSittingInVehicle())
                            UI.Screen.ShowSubtitle("Bring the ~o~money mule~s~ back to his ~y~location~s~ safely.", 100);
                        //  Near player
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 75f)
                        {
                            // Within 8 m of the spawn point, the car is slowed and the mule is
                            // told to walk there. This block runs again on every tick in range,
                            // re-issuing the halt and the walk task.
                            if (Game.Player.Character.Position.DistanceTo(npcPedPos) < 8f)
                            {
                                Game.Player.Character.CurrentVehicle.BringToHalt(5.0f, 3, false);
                                npcPed.Task.FollowNavMeshTo(npcPedPos);
                                Script.Wait(500);
                                Game.Player.Character.CurrentVehicle.StopBringingToHalt();

                                // Pays once, since payoutAmount is zeroed inside. Example: 40,000
                                // withdrawn gives the player 34,000, and the 6,000 kept back
                                // matches the banner's 5% plus 10%.
                                if (payoutAmount > 0)
                                {
                                    Game.Player.Money += (int)Math.Round(payoutAmount * 0.85);
                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                                    UI.Notification.PostTicker("~g~Money mule gave you $" + (int)Math.Round(payoutAmount * 0.85) + " after his cut.~s~", true, true);
                                    payoutAmount = 0;
                                    Script.Wait(250);
                                    Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, npcPed, "GENERIC_THANKS", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                                    Script.Wait(250);
                                }

                                // The job completes only once the mule is within 1.5 m of his
                                // spawn point; until then this state keeps running with
                                // payoutAmount already 0.
                                if (npcPed.Position.DistanceTo(npcPedPos) < 1.5f)
                                {
                                    Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                                    npcPed.Task.StandStill(-1);
                                    Script.Wait(2500);
                                    // The ped is deleted outright, unlike the failure paths that
                                    // only mark it no longer needed; npcPed still holds the
                                    // reference afterwards.
                                    npcPed.Delete();
                                    npcBlip.Alpha = 0;
                                    npcBlip.ShowRoute = false;
                                    npcBlip.Delete();
                                    npcBlip = null;

                                    // The banner is replaced rather than reused, and the old one
                                    // is removed first so the pool holds one instance; the new one
                                    // uses text color 12 instead of the initial 30.
                                    pool.Remove(successMessage);
                                    successMessage = new BigMessage("Wire Successful", "Money mule kept 5% for himself and sent 10% to ZERO")
                                    {
                                        TextColor = 12,
                                        BackgroundColor = 18,
                                        Type = MessageType.Customizable
                                    };
                                    pool.Add(successMessage);

                                    successMessage.Visible = true;

                                    // Update hides the banner 7 seconds from now.
                                    messageEndTime = DateTime.Now.AddSeconds(7);


                                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "PROPERTY_PURCHASE", "HUD_AWARDS", 0);

                                    DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "I got my cut. Good job keep sending me the work.");
                                    chequesInventory.HideBlips();
                                    jobIndex = -1;
                                }
                            }
                        } else
                        {
                            UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                            UI.Screen.ShowSubtitle("You left the ~o~money mule~s~, ZERO is pissed.", 5000);
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "You left the mule? We lost the money and the log is fried, good job!");
                            npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                            npcPed = null;                  //  Reset npcPed to null
                            npcBlip.ShowRoute = false;
                            npcBlip.Alpha = 0;
                            npcBlip.Delete();
                            npcBlip = null;
                            chequesInventory.HideBlips();
                            jobIndex = -1;
                        }
                    }
                    else
                    {
                        UI.Screen.ShowSubtitle("You need a ~b~car~s~.", 100);
                    }

                    break;

            }

            InitEntities();

            _iFruit.Update();
        }

        public void KeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.NumPad3)
            {
            }
        }

        /// <summary>
        /// Rolls the outcome at the bank. rand.Next(0, 99) returns 0 to 98, so 60 values succeed,
        /// 20 (60 to 79) bring the police and 19 (80 to 98) make the mule flee. The amount is
        /// 30,000 to 75,000 inclusive and is drawn even when nothing is paid.
        /// </summary>
        private void Payout()
        {
            int roll = rand.Next(0, 99);
            int amount = rand.Next(30000, 75001);

            if (roll < 60) //  Success, wire transfer $30 000 to $75 000
            {
                // Success only stores the amount. It is paid in state 40 after the return trip, so
                // losing the mule before then pays nothing.
                payoutAmount = amount;
                UI.Notification.PostTicker("~g~Money mule withdrew $" + amount + " successfully.~s~", true, true);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
                Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, npcPed, "GENERIC_THANKS", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, Game.Player.Character, "PURCHASE_ONLINE", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                Script.Wait(500);
                // State 30 waits for the mule to reboard the player's vehicle.
                jobIndex = 30;
            }
            else if (roll < 80) //  Caught, triggers wanted level
            {
                // The flee task is given while the reference is still held; after release the ped
                // is left to the game.
                npcPed.Task.FleeFrom(Game.Player.Character);
                npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                npcPed = null;                  //  Reset npcPed to null
                npcBlip.ShowRoute = false;
                npcBlip.Alpha = 0;
                npcBlip.Delete();
                npcBlip = null;
                // Sets wanted level 3, and the second call applies it at once.
                Function.Call(Hash.SET_PLAYER_WANTED_LEVEL, Game.Player.Handle, 3);
                Function.Call(Hash.SET_PLAYER_WANTED_LEVEL_NOW, Game.Player.Handle, false);
                Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, Game.Player.Character, "GENERIC_CURSE_HIGH", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                UI.Screen.ShowSubtitle("Cops were called, flee the scene.", 5000);
                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "The fucking feds? Be careful next time.");
                chequesInventory.HideBlips();
                jobIndex = -1;
            } else
            { //Money mule runs away with a part of the money
                npcPed.Task.FleeFrom(Game.Player.Character);
                // The mule's cash grows by 15% of the rolled amount; for example, 50,000 adds
                // 7,500.
                npcPed.Money += (int)Math.Round(amount * 0.15);
                npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                npcPed = null;                  //  Reset npcPed to null
                npcBlip.ShowRoute = false;
                npcBlip.Alpha = 0;
                npcBlip.Delete();
                npcBlip = null;
                Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, Game.Player.Character, "WAIT_FOR_ME", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                UI.Screen.ShowSubtitle("~o~Money mule~s~ got scared and started running. ~r~Kill him~s~ or ~b~let him go~s~.", 5000);
                // Waits 2.5 s so the contact's message follows the subtitle instead of arriving
                // with it.
                Script.Wait(2500);
                DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "Damn man what the fuck happened? Be careful next time.");
                chequesInventory.HideBlips();
                jobIndex = -1;
            }
        }

        /// <summary>
        /// One-time setup for a newly spawned mule, run from Update each tick but gated by
        /// npcPedSpawned. It blocks ambient reactions, puts him in the player's relationship group,
        /// and starts a phone-standing scenario unless he already follows the player.
        /// </summary>
        private void InitEntities()
        {

            //  INIT NPCPED
            if (npcPed != null && npcPedSpawned == false)
            {
                npcPed.BlockPermanentEvents = true;
                npcPed.RelationshipGroup = Game.Player.Character.RelationshipGroup;
                if (Function.Call<int>(Hash.GET_PED_GROUP_INDEX, npcPed) != Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character))
                {
                    Function.Call(Hash.TASK_START_SCENARIO_IN_PLACE, npcPed, "WORLD_HUMAN_STAND_MOBILE", 0, true);
                }

                npcPedSpawned = true;
            }
        }

        /// <summary>
        /// Creates a mule only when none exists, so a live ped keeps his old spawn point. The
        /// dictionary is copied to a list so a random index can pick an entry: 10 entries give
        /// index 0 to 9.
        /// </summary>
        private void SpawnMoneyMule()
        {
            if (npcPed == null || !npcPed.Exists())
            {
                int randomIndex = rand.Next(0, npcPedsPositions.Count);
                var positionList = npcPedsPositions.ToList();
                var randomPedInfo = positionList[randomIndex];
                //  Get ped and heading
                npcPedPos = randomPedInfo.Key;
                npcPedHeading = randomPedInfo.Value;
                npcPed = World.CreatePed(npcPedModel, npcPedPos, npcPedHeading);
                // Resetting the flag makes InitEntities set up this new ped on the next Update.
                npcPedSpawned = false;
            }

            // An existing blip, left from a dead-mule run, is reused and moved to the new spawn
            // point.
            if (npcBlip == null)
            {
                npcBlip = World.CreateBlip(npcPedPos);
            }
            npcBlip.Position = npcPedPos;

        }

        /// <summary>
        /// Per-tick check shared by every active state. It tracks the mule on the map in state 5,
        /// joins him to the player's group when close, moves 5 to 10 once he sits in the player's
        /// vehicle, and ends the job if he is dead.
        /// </summary>
        private void MoneyMuleUpdate()
        {

            //  NPCPED is not null
            if (npcPed != null)
            {
                //  NPCPED is alive
                if (npcPed.IsAlive)
                {
                    if (npcBlip != null || npcBlip.Exists())
                    {
                        // Only in state 5 does the blip follow the mule; in other states it stays
                        // where it was placed.
                        if (jobIndex == 5)
                        {
                            npcBlip.Position = npcPed.Position;
                        }

                    }

                    //  Not in the player's group
                    if (Function.Call<int>(Hash.GET_PED_GROUP_INDEX, npcPed) != Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character))
                    {
                        //  Player is near
                        if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 10f)
                        {
                            Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                            //  Ped ask for a ride everywhere
                            Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, npcPed, "GENERIC_HI", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                            int playerGroup = Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character);
                            Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, npcPed, playerGroup);
                            Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, npcPed, true);
                            Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                            jobIndex = 5;
                        }


                        // From a vehicle, the wider 16 m range prompts for the horn instead.
                        if (Game.Player.Character.CurrentVehicle != null)
                        {
                            //  Player near
                            if (Game.Player.Character.Position.DistanceTo(npcPed.Position) < 16f && Function.Call<int>(Hash.GET_PED_GROUP_INDEX, npcPed) != Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character))
                            {
                                DisplayHelpTextThisFrame("Press ~INPUT_VEH_HORN~ to alert the ~o~money mule~s~.");

                                //  and player honk
                                if (Game.Player.Character.CurrentVehicle.IsHornActive && Function.Call<int>(Hash.GET_PED_GROUP_INDEX, npcPed) != Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character))
                                {
                                    Function.Call(Hash.CLEAR_PED_TASKS, npcPed);
                                    //  Ped ask for a ride everywhere
                                    Function.Call(Hash.PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE, npcPed, "GENERIC_HI", "SPEECH_PARAMS_FORCE_NORMAL_CLEAR", 0);
                                    int playerGroup = Function.Call<int>(Hash.GET_PED_GROUP_INDEX, Game.Player.Character);
                                    Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, npcPed, playerGroup);
                                    Function.Call(Hash.SET_PED_NEVER_LEAVES_GROUP, npcPed, true);
                                    jobIndex = 5;
                                }
                            }
                        }
                    }

                    // Boarding is acted on only in state 5; in later states the same condition
                    // holds without effect.
                    if (npcPed != null && npcPed.CurrentVehicle == Game.Player.Character.CurrentVehicle && npcPed.IsSittingInVehicle())
                    {
                        if (jobIndex == 5)
                        {
                            // The blip is hidden rather than removed, because state 30 reuses it
                            // for the drop-off.
                            npcBlip.Alpha = 0;
                            npcBlip.ShowRoute = false;
                            DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "Wire transfer is sent. Go at any ~y~Fleeca Bank~s~ to withdraw FAST.");
                            jobIndex = 10;
                        }
                    }

                }
                else
                {
                    // Death ends the job in whatever state called this. npcBlip is left as it is,
                    // and the 500 ms wait spaces the subtitle from the phone message.
                    npcPed.MarkAsNoLongerNeeded();    //  Despawn ped
                    npcPed = null;                  //  Reset npcPed to null
                    UI.Notification.PostTicker("~r~Wire transfer failed.~s~", true, true);
                    Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Hack_Failed", "DLC_HEIST_BIOLAB_PREP_HACKING_SOUNDS", 0);
                    UI.Screen.ShowSubtitle("The ~o~money mule~s~ died. ZERO is really pissed off.", 5000);
                    Script.Wait(500);
                    DisplayPhoneNotification("CHAR_HUMANDEFAULT", "ZERO", "Bank drop", "What the actual fuck... You got the ~o~money mule killed~s~?!");
                    chequesInventory.HideBlips();
                    jobIndex = -1;
                }

            }

        }

        /// <summary>
        /// Help text from this native lasts one frame, so callers re-issue it every tick while the
        /// prompt applies; the "STRING" label makes the substring the whole message.
        /// </summary>
        private void DisplayHelpTextThisFrame(string text)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 1, -1);
        }

        /// <summary>
        /// Posts a feed message styled as a text from a contact: contactIcon serves as both texture
        /// dictionary and texture name, with title and subtitle shown above the message.
        /// </summary>
        private void DisplayPhoneNotification(string contactIcon, string title, string subtitle, string message)
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Menu_Accept", "Phone_SoundSet_Default", 0);
            Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
            Function.Call<int>(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, contactIcon, contactIcon, true, 0, title, subtitle);
        }


        /// <summary>
        /// Deletes any live mule and blip; jobIndex and the bank blips are left as they are.
        /// </summary>
        public void Cleanup()
        {
            if (npcPed != null && npcPed.Exists())
            {
                npcPed.Delete();
            }

            if (npcBlip != null && npcBlip.Exists())
            {
                npcBlip.Alpha = 0;
                npcBlip.Delete();
            }

            UI.Notification.PostTicker("Cleaned up ~g~ScamV.WireTransfers~s~ script", true, true);
        }

    }

}
