/*
 * Checks the rules the jobs depend on. Inventory bounds and carry limits are checked by calling
 * DumpsInventory and ChequesInventory directly, and the ini round trip, settings, card limits, the
 * deposit limit, ZERO's call branches and the mule's endings are checked through Host frames. For
 * random rolls, a test loops up to a fixed count until each outcome is seen, and asserts the money
 * and wanted level each outcome must give.
 */
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;
using Control = GTA.Control;

namespace ScamV.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : Fresh
    {
        [Fact]
        public void InventoriesIgnoreAmountsOfZeroOrLessAndRemoveNoMoreThanHeld()
        {
            // Set and Add ignore 0 and negative amounts, so the count stays 2. Remove fails for
            // more than is held or for 0, and succeeds for exactly 2.
            var dumps = new DumpsInventory();
            dumps.SetDumps101(2);
            dumps.SetDumps101(0);
            dumps.AddDumps101(-1);
            Assert.Equal(2, dumps.GetDumps101Count());
            Assert.False(dumps.RemoveDumps101(3));
            Assert.False(dumps.RemoveDumps101(0));
            Assert.True(dumps.RemoveDumps101(2));
            Assert.Equal(0, dumps.GetDumps101Count());

            // The cheque counts follow the same rules, and a failed Remove leaves the count
            // unchanged.
            var cheques = new ChequesInventory();
            cheques.SetFakeCheques(1);
            cheques.SetFakeCheques(-1);
            cheques.AddFakeCheques(0);
            Assert.Equal(1, cheques.GetFakeCheques());
            Assert.False(cheques.RemoveFakeCheques(2));
            Assert.Equal(1, cheques.GetFakeCheques());
        }

        [Fact]
        public void ChequeSuppliesKeepCarryLimitsAndOneTimePurchases()
        {
            var cheques = new ChequesInventory();
            Money = 100000;
            // With ample money, the fourth buy of each item is refused at the limit of 3, and the
            // limit is posted.
            for (int i = 0; i < 4; i++) cheques.BuyBlankCheques();
            for (int i = 0; i < 4; i++) cheques.BuyAccountNumbers();
            Assert.Equal((3, 3), (cheques.GetBlankCheques(), cheques.GetAccountNumbers()));
            Assert.True(Posted("~r~You can only carry 3 Blank Cheques on you"));
            Assert.True(Posted("~r~You can only have 3 Account Numbers on your laptop"));

            // While 3 Fake Cheques are held, printing is refused and uses up no supplies.
            cheques.SetFakeCheques(3);
            cheques.PrintCheques();
            Assert.True(Posted("~r~You can only carry 3 Fake Cheques on you"));
            Assert.Equal((3, 3, 3), (cheques.GetBlankCheques(), cheques.GetAccountNumbers(), cheques.GetFakeCheques()));

            // Second buys of the printer and contact charge nothing. The total is 15000 for three
            // Blank Cheques at 5000, 6000 for three Account Numbers at 2000, 10000 for the printer
            // and 30000 for the contact.
            cheques.BuyPrinter();
            cheques.BuyPrinter();
            cheques.BuyContact();
            cheques.BuyContact();
            Assert.Equal(100000 - 15000 - 6000 - 10000 - 30000, Money);
            Assert.Single(Host.All<Prop>());
            // Reset followed by CreateProp must still leave exactly one printer prop.
            cheques.Reset();
            cheques.CreateProp();
            Assert.Single(Host.All<Prop>());

            // One short of the 15000 price buys no log and posts the shortage.
            Money = 14999;
            Host.Posts.Clear();
            cheques.BuyFleecaLogs();
            Assert.Equal(0, cheques.GetFleecaLogs());
            Assert.True(Posted("~r~You don't have enough money"));
        }

        [Fact]
        public void EveryIniKeySurvivesASaveAndANewStart()
        {
            // Every inventory key has a non-zero value or True, so a value lost on load or save
            // would show up after the second session.
            string[] inventory = { "Dumps101=1", "Dumps201=2", "Clone101=3", "Clone201=4", "BlankCheques=1", "FakeCheques=2", "AccountNumbers=3", "PrinterOwned=True", "ContactUnlocked=True", "FleecaLogs=5" };
            Ini("[Settings]\nInventoryKey=F9\nToggleFleecaBlips=True\n[Inventory]\n" + string.Join("\n", inventory) + "\n");
            Start();
            Host.Abort();
            Host.Reset();
            Start();
            Host.Abort();

            foreach (string[] pair in inventory.Select(line => line.Split('=')))
                Assert.Equal(pair[1], Saved(pair[0]));
            ScriptSettings settings = ScriptSettings.Load("scripts\\ScamV.ini");
            Assert.Equal("F9", settings.GetValue("Settings", "InventoryKey", ""));
            Assert.True(settings.GetValue("Settings", "ToggleFleecaBlips", false));
        }

        [Fact]
        public void SettingsSetTheInventoryKeyAndTheFleecaBlips()
        {
            // ToggleFleecaBlips=false removes the Fleeca blips, and F9 replaces F7 as the overlay
            // key.
            Ini("[Settings]\nInventoryKey=F9\nToggleFleecaBlips=false\n");
            Start();
            Assert.DoesNotContain(Host.All<Blip>(), blip => blip.Name == "Fleeca Bank");
            Host.KeyDown(Keys.F7);
            Host.Frame();
            Assert.DoesNotContain("CLONE CARDS", Host.Drawn);
            Host.KeyDown(Keys.F9);
            Host.Frame();
            Assert.Contains("CLONE CARDS", Host.Drawn);
        }

        [Fact]
        public void AtmAndRegisterShareOneLimitThatEndsInAStolenCard()
        {
            // Eighty uses alternate between the ATM and the register, 40 cards each. Going to the
            // origin first closes the previous menu.
            Ini("[Inventory]\nClone101=40\nClone201=40\n");
            Start();
            Host.PlaceProp("prop_atm_01", new Vector3(100, 100, 30));
            Host.PlaceProp("p_till_01_s", new Vector3(200, 200, 30));
            int run = 0, reports = 0;
            for (int i = 0; i < 80; i++)
            {
                int before = Money;
                Host.Posts.Clear();
                At(0, 0, 0);
                At(i % 2 == 0 ? 100 : 200, i % 2 == 0 ? 101 : 201, 30);
                Press(Control.PhoneDown);
                Press(Control.FrontendAccept);
                // A stolen report keeps money unchanged and gives two stars, and it restarts the
                // run count.
                if (Posted("~r~Card was reported stolen, the cops were called!"))
                {
                    Assert.Equal((before, 2), (Money, Host.Wanted));
                    Host.Wanted = 0;
                    run = 0;
                    reports++;
                }
                else
                {
                    // Otherwise money rises, and the run since the last report never exceeds 10
                    // uses across both machines.
                    Assert.True(Money > before);
                    Assert.InRange(++run, 1, 10);
                }
            }
            // All 80 cards end up spent, and between 2 and 30 reports are expected.
            Assert.Equal(("0", "0"), (Saved("Clone101"), Saved("Clone201")));
            Assert.InRange(reports, 2, 30);
        }

        [Fact]
        public void DepositsAllowThreeTriesADayAndFlaggedOnesGiveThreeStars()
        {
            Ini("[Inventory]\nFakeCheques=30\n");
            Start();
            Host.PlaceProp("v_corp_bank_pen", new Vector3(300, 300, 30));
            At(300, 301, 30);
            bool flagged = false, paid = false;
            // Loops for up to ten days until both a flagged deposit and a paid one have been seen.
            for (int day = 2; day < 12 && !(flagged && paid); day++)
            {
                for (int i = 0; i < 3; i++)
                {
                    int before = Money;
                    Press(Control.Context);
                    // A flagged deposit gives three stars and keeps money unchanged; a paid one
                    // adds 12000 to 22000.
                    if (Host.Wanted == 3)
                    {
                        flagged = true;
                        Assert.Equal(before, Money);
                        Host.Wanted = 0;
                    }
                    else
                    {
                        paid = true;
                        Assert.InRange(Money - before, 12000, 22000);
                    }
                }
                Host.Posts.Clear();
                // A fourth press on the same day posts the daily limit. Setting the clock to noon
                // of the next day number posts the reset.
                Press(Control.Context);
                Assert.True(Posted("~r~You already tried to deposit 3 Fake Cheques today, wait until midnight."));
                Host.SetClock(12, day);
                Host.Frame();
                Assert.True(Posted("FLEECA BANK - Limit reset"));
            }
            Assert.True(flagged && paid);
        }

        [Fact]
        public void ZeroAnswersHoursWantedLevelLogsAndASecondCall()
        {
            Ini("[Inventory]\nContactUnlocked=True\nFleecaLogs=2\n");
            Start();
            // Hour 16 is closed. At hour 7 with one star, ZERO asks the player to lose the cops. A
            // clean call spends one log and puts the mule blip on the mule.
            Host.SetClock(16, 1);
            Call("ZERO");
            Assert.True(Posted("ZERO - Bank closed"));

            Host.SetClock(7, 1);
            Host.Wanted = 1;
            Call("ZERO");
            Assert.True(Posted("ZERO - Lose cops"));

            Host.Wanted = 0;
            Call("ZERO");
            Assert.Equal("1", Saved("FleecaLogs"));
            Blip blip = Host.All<Blip>().Single(b => b.Name == "Money Mule");
            Assert.Equal(Mule.Position, blip.Position);

            // Calling while the mule is out posts the warning, hides the blip with alpha 0 and
            // spends no log.
            Call("ZERO");
            Assert.True(Posted("Be ready next time you call me."));
            Assert.Equal(0, blip.Alpha);
            Assert.Equal("1", Saved("FleecaLogs"));

            // The next call spends the last log. One more, with none left, posts the Bank log
            // message, and the mule ignores permanent events.
            Call("ZERO");
            Assert.Equal("0", Saved("FleecaLogs"));
            Call("ZERO");
            Assert.True(Posted("ZERO - Bank log"));
            Assert.True(Mule.BlockPermanentEvents);
        }

        [Fact]
        public void LeavingTheMuleBehindOrHisDeathEndsTheJob()
        {
            // Three logs cover three pickups. Leaving the car and driving 1000 m away ends the
            // first job, the mule's death ends the second, and the third sends the wire.
            Ini("[Inventory]\nContactUnlocked=True\nFleecaLogs=3\n");
            Start();
            Host.SetClock(10, 1);
            PickUpMule();
            Host.LeaveCar();
            At(1000, 1000, 0);
            Host.EnterCar();
            Host.Frame();
            Assert.True(Posted("You left the mule?"));

            PickUpMule();
            Mule.Kill();
            Host.Frame();
            Assert.True(Posted("You got the ~o~money mule killed~s~?!"));

            Host.Posts.Clear();
            PickUpMule();
            Assert.True(Posted("Wire transfer is sent."));
        }

        [Fact]
        public void HonkingWithin16MetresCallsTheMuleToTheCar()
        {
            Ini("[Inventory]\nContactUnlocked=True\nFleecaLogs=1\n");
            Start();
            Host.SetClock(10, 1);
            Call("ZERO");
            // The car is 12 m from the mule. The horn prompt shows, but with no honk no wire is
            // sent.
            Game.Player.Character.Position = Mule.Position + new Vector3(12, 0, 0);
            Host.EnterCar();
            Host.Frame();
            Assert.Equal("Press ~INPUT_VEH_HORN~ to alert the ~o~money mule~s~.", Host.HelpText);
            Host.Frame();
            Assert.False(Posted("Wire transfer is sent."));

            // A honk within 16 m calls the mule to the car, and the wire is sent within two
            // frames.
            Host.Honk();
            Host.Frame();
            Host.Frame();
            Assert.True(Posted("Wire transfer is sent."));
        }

        [Fact]
        public void WireRollCanBringThePoliceOrMakeTheMuleFlee()
        {
            Ini("[Inventory]\nContactUnlocked=True\nFleecaLogs=60\n");
            Start();
            Host.SetClock(10, 1);
            bool police = false, fled = false;
            for (int i = 0; i < 60 && !(police && fled); i++)
            {
                Host.Wanted = 0;
                Host.Posts.Clear();
                ToTheBank();
                Ped mule = Mule;
                // A withdrawal is set aside by killing the mule, which ends that job.
                if (Posted("withdrew"))
                {
                    mule.Kill();
                    Host.Frame();
                    continue;
                }
                // A failed roll never pays the player. Three stars means the police came and the
                // mule holds nothing; otherwise he flees holding 4500 to 11250.
                Assert.True(Posted("~r~Wire transfer failed.~s~"));
                Assert.Equal(0, Money);
                if (Host.Wanted == 3)
                {
                    police = true;
                    Assert.Equal(0, mule.Money);
                }
                else
                {
                    fled = true;
                    Assert.InRange(mule.Money, 4500, 11250);
                }
            }
            Assert.True(police && fled);
        }
    }
}
