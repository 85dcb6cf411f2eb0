/*
 * Drives the script through each of its jobs, one test apiece, from the fresh world and folder the
 * base class sets up. Each test seeds scripts/ScamV.ini with Ini, calls Start, then moves the
 * player with At, presses controls with Press or Pick, or dials with Call; each of these runs a
 * Host frame. The test then checks drawn menu lines, posted messages, money, wanted level and the
 * [Inventory] values that Saved reads back from the ini. Where the script rolls at random, a test
 * accepts either outcome, or repeats the step until it has seen every outcome.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Control = GTA.Control;
using GTA;
using GTA.Math;
using Xunit;

namespace ScamV.Tests
{
    /// <summary>
    /// One test a job of the script, J1 to J15.
    /// </summary>
    public class JobTests : Fresh
    {
        /// <summary>
        /// Models expected exactly once after Start. Element 0 is the laptop, which J1 deletes and
        /// then expects to be back.
        /// </summary>
        static readonly string[] laptopProps = { "xm_prop_x17_laptop_lester_01", "prop_cs_credit_card", "m23_2_prop_m32_mazebankcard_01a", "m23_2_prop_m32_cbkeycard_01a" };

        [Fact]
        public void J1_StartLoadsTheIniAndPlacesBlipsPropsAndContacts()
        {
            // PrinterOwned adds the printer prop to the expected models, and ContactUnlocked lets
            // ZERO answer the call at the end.
            Ini("[Inventory]\nPrinterOwned=True\nContactUnlocked=True\n");
            Start();

            Assert.True(Posted("~g~ScamV~s~ script loaded successfully"));
            Assert.Single(Host.All<Blip>(), blip => blip.Name == "Hideout");
            // Six Fleeca blips appear when the ini has no [Settings]; RuleTests shows that
            // ToggleFleecaBlips=false removes them.
            Assert.Equal(6, Host.All<Blip>().Count(blip => blip.Name == "Fleeca Bank"));
            foreach (string model in laptopProps.Concat(new[] { "v_res_printer" }))
                Assert.Single(Host.All<Prop>(), prop => prop.Model.Name == model);
            // After the laptop is deleted, one more frame must put it back; Assert.Single also
            // rules out a duplicate copy.
            Host.All<Prop>().First(prop => prop.Model.Name == laptopProps[0]).Delete();
            Host.Frame();
            Assert.Single(Host.All<Prop>(), prop => prop.Model.Name == laptopProps[0]);

            // At hour 6 of day 1 ZERO only answers that the bank is closed; RuleTests has hour 7
            // answered and hour 16 closed.
            Host.SetClock(6, 1);
            Call("ZERO");
            Assert.True(Posted("ZERO - Bank closed"));
        }

        [Fact]
        public void J2_LaptopLogsInAndClosesOnLogoutOrWalkingAway()
        {
            Start();
            At(-109.8f, -6.8f, 70.4f);
            // The login prompt shows only at the laptop spot. Context opens the menu, and one more
            // frame is needed before its lines are drawn.
            Assert.Equal("Press ~INPUT_CONTEXT~ to login", Host.HelpText);
            Press(Control.Context);
            Host.Frame();
            // The first lines are the title and subtitle, then the items: the selected item starts
            // with "> " and the others with two spaces.
            Assert.Equal(new[] { "ScamV", "Laptop", "> Tor Market", "  Inventory", "  Create ~g~Clone Card~s~", "  Logout" }, Host.Drawn.Take(6));

            // Pick(3) moves from Tor Market to Logout and activates it; the extra frame lets the
            // menu close.
            Pick(3);
            Host.Frame();
            Assert.DoesNotContain("Laptop", Host.Drawn);

            // Reopening the menu and walking to the origin must also close it, with no Logout.
            Press(Control.Context);
            At(0, 0, 0);
            Host.Frame();
            Assert.DoesNotContain("Laptop", Host.Drawn);
        }

        [Fact]
        public void J3_TorMarketSellsDumpsWhileTheMoneyLasts()
        {
            Start();
            // Starting from 600, the first Pick(1) buys the 101 dump at item 1 for 100, leaving
            // 500. The second moves on to the 201 dump at item 2 and buys it for 500, leaving 0.
            Money = 600;
            OpenTorMarket();
            Pick(1);
            Assert.Equal(500, Money);
            Pick(1);
            Assert.Equal(0, Money);
            // Each purchase is written to the ini at once, since Saved reads the file and no Abort
            // has run.
            Assert.Equal("1", Saved("Dumps101"));
            Assert.Equal("1", Saved("Dumps201"));

            // With 0 money, accepting the same item again posts the shortage and the count stays
            // at 1.
            Press(Control.FrontendAccept);
            Assert.True(Posted("~r~You don't have enough money"));
            Assert.Equal("1", Saved("Dumps201"));
        }

        [Fact]
        public void J4_AccountNumbersAndFleecaLogsStayLockedUntilOwned()
        {
            Start();
            Money = 20000;
            OpenTorMarket();
            // Item 4 is Account Numbers and, two steps further, item 6 is Fleeca Logs. With
            // neither flag set, both are drawn as disabled and money is untouched.
            Pick(4);
            Pick(2);
            Assert.Equal(20000, Money);
            Assert.Contains("  $2000 - ~b~Account Numbers (disabled)", Host.Drawn);
            Assert.Contains("> $15000 - ~b~Fleeca Logs (disabled)", Host.Drawn);

            // Abort and Reset start a second session in the same folder, so the ini written next
            // replaces the first one.
            Host.Abort();
            Host.Reset();
            Ini("[Inventory]\nPrinterOwned=True\nContactUnlocked=True\n");
            Start();
            Money = 20000;
            OpenTorMarket();
            Pick(4);
            Pick(2);
            // With both flags set, the same steps cost 2000 + 15000, taking 20000 down to 3000.
            Assert.Equal(3000, Money);
            Assert.Equal("1", Saved("AccountNumbers"));
            Assert.Equal("1", Saved("FleecaLogs"));
        }

        [Fact]
        public void J5_EncodingTurnsADumpIntoACloneCard()
        {
            Ini("[Inventory]\nDumps101=1\nDumps201=1\n");
            Start();
            // Pick(2) on the laptop opens Create Clone Card. Accepting its first item turns one
            // 101 dump into one 101 clone, and both counts are saved.
            OpenLaptop();
            Pick(2);
            Press(Control.FrontendAccept);
            Assert.Equal("0", Saved("Dumps101"));
            Assert.Equal("1", Saved("Clone101"));

            // The second accept finds no 101 dumps, posts that, and does not add another clone.
            Press(Control.FrontendAccept);
            Assert.True(Posted("~r~You don't have any 101 Dumps"));
            Assert.Equal("1", Saved("Clone101"));

            // Pick(1) moves to the 201 item and encodes the 201 dump the same way.
            Pick(1);
            Assert.Equal("0", Saved("Dumps201"));
            Assert.Equal("1", Saved("Clone201"));
        }

        [Fact]
        public void J6_InventoryOverlayTogglesByKeyPadAndLaptop()
        {
            // Without [Settings], F7 toggles the overlay and Back hides it. Fake Cheques are drawn
            // out of 3, the carry limit that RuleTests checks.
            Ini("[Inventory]\nDumps101=2\nFakeCheques=1\n");
            Start();
            Host.KeyDown(Keys.F7);
            Host.Frame();
            Assert.Contains("2 ~b~101 Dumps~s~", Host.Drawn);
            Assert.Contains("1/3 ~g~Fake Cheques~s~", Host.Drawn);
            Host.KeyDown(Keys.Back);
            Host.Frame();
            Assert.DoesNotContain("CLONE CARDS", Host.Drawn);

            // VehicleDuck and ScriptPadLeft pressed in one frame open the overlay from a pad, and
            // FrontendCancel closes it.
            Press(Control.VehicleDuck, Control.ScriptPadLeft);
            Assert.Contains("CLONE CARDS", Host.Drawn);
            Press(Control.FrontendCancel);
            Assert.DoesNotContain("CLONE CARDS", Host.Drawn);

            // Laptop item 1 (Inventory) shows the overlay as well; it is drawn after the extra
            // frame.
            OpenLaptop();
            Pick(1);
            Host.Frame();
            Assert.Contains("CLONE CARDS", Host.Drawn);
        }

        [Fact]
        public void J7_MaterialShopSellsPrinterChequesAndContact()
        {
            Start();
            Money = 45000;
            OpenLaptop();
            // While the laptop is open, the Material Shop call must not open the shop; Cancel
            // closes the laptop first.
            Call("Material Shop");
            Host.Frame();
            Assert.DoesNotContain("Material Shop", Host.Drawn);
            Press(Control.FrontendCancel);

            Call("Material Shop");
            Host.Frame();
            // Blank Cheques comes first and stays disabled until the printer is owned. Pick(1)
            // buys the printer for 10000 (45000 to 35000) and places its prop.
            Assert.Contains("> $5000 - ~b~Blank Cheques (disabled)", Host.Drawn);
            Pick(1);
            Assert.Equal(35000, Money);
            Assert.Equal("True", Saved("PrinterOwned"));
            Assert.Single(Host.All<Prop>(), prop => prop.Model.Name == "v_res_printer");
            // Moving back up to Blank Cheques and accepting buys one for 5000, leaving 30000.
            Press(Control.FrontendUp);
            Press(Control.FrontendAccept);
            Assert.Equal("1", Saved("BlankCheques"));
            // Two steps down from Blank Cheques is the contact, which costs the remaining 30000.
            Pick(2);
            Assert.Equal(0, Money);
            Assert.Equal("True", Saved("ContactUnlocked"));
            Press(Control.FrontendCancel);

            OpenTorMarket();
            Host.Frame();
            // After these purchases, the Tor Market shows both items without "(disabled)".
            Assert.Contains("  $2000 - ~b~Account Numbers", Host.Drawn);
            Assert.Contains("  $15000 - ~b~Fleeca Logs", Host.Drawn);
            // Now that the contact is unlocked, ZERO answers at hour 20, but only to say the bank
            // is closed.
            Host.SetClock(20, 1);
            Call("ZERO");
            Assert.True(Posted("ZERO - Bank closed"));
        }

        [Fact]
        public void J8_PrinterPrintsAFakeCheque()
        {
            // One Account Number plus one Blank Cheque prints one Fake Cheque, and all three
            // counts are saved at once.
            Ini("[Inventory]\nPrinterOwned=True\nAccountNumbers=1\nBlankCheques=1\n");
            Start();
            At(-112.68f, -11.0007f, 69.9326f);
            Assert.Equal("Press ~INPUT_CONTEXT~ to print", Host.HelpText);
            Press(Control.Context);
            Press(Control.FrontendAccept);
            Assert.Equal("1", Saved("FakeCheques"));
            Assert.Equal("0", Saved("AccountNumbers"));
            Assert.Equal("0", Saved("BlankCheques"));

            // With no supplies left, a second print posts the shortage.
            Press(Control.FrontendAccept);
            Assert.True(Posted("~r~You don't have enough Account Numbers or Blank Cheques"));
        }

        /// <summary>
        /// Each row gives a machine model, the card it takes, the menu title, the highest payout,
        /// the text refusing a wanted player, the text for having no card, and the other machine's
        /// model for the walk-away check.
        /// </summary>
        [Theory]
        [InlineData("prop_atm_01", "Clone201", "ATM", 3000, "withdraw cash while wanted", "any 201 Clone Cards", "p_till_01_s")]
        [InlineData("p_till_01_s", "Clone101", "Register", 600, "buy Gift Cards while wanted", "any 101 Clone Cards", "prop_atm_01")]
        public void J9_J10_CloneCardPaysAtAtmOrRegister(string model, string card, string menu, int most, string wanted, string none, string other)
        {
            Ini("[Inventory]\n" + card + "=1\n");
            Start();
            Host.PlaceProp(model, new Vector3(100, 100, 30));
            At(100, 101, 30);
            // PhoneDown within 1 m of the placed machine opens its menu; the extra frame draws it.
            Press(Control.PhoneDown);
            Host.Frame();
            Assert.Contains(menu, Host.Drawn);

            // At wanted level 1 the payment is refused before any card is spent.
            Host.Wanted = 1;
            Press(Control.FrontendAccept);
            Assert.True(Posted("~r~You can't " + wanted));
            Host.Wanted = 0;
            Press(Control.FrontendAccept);
            // The card is spent either way. A stolen-card report leaves money at 0 and gives two
            // stars; otherwise the payout is from 1 up to the row's highest, 3000 at an ATM or 600
            // at a register.
            Assert.Equal("0", Saved(card));
            if (Posted("reported stolen")) Assert.Equal((0, 2), (Money, Host.Wanted));
            else Assert.InRange(Money, 1, most);

            Host.Wanted = 0;
            Press(Control.PhoneDown);
            Press(Control.FrontendAccept);
            // With the card gone, the accept posts the empty text, and Pick(2) activates the item
            // that closes the menu.
            Assert.True(Posted("~r~You don't have " + none));
            Pick(2);
            Host.Frame();
            Assert.DoesNotContain(menu, Host.Drawn);

            // Walking on to the other machine, past a spot near both, closes the menu.
            Host.PlaceProp(other, new Vector3(100, 102.8f, 30));
            Press(Control.PhoneDown);
            // The spot at 101.4 is 1.4 m from the first machine and 1.4 m from the other one at
            // 102.8.
            At(100, 101.4f, 30);
            At(100, 102.8f, 30);
            Host.Frame();
            Assert.DoesNotContain(menu, Host.Drawn);
        }

        [Fact]
        public void J11_BankPenTakesAFakeCheque()
        {
            Ini("[Inventory]\nFakeCheques=1\n");
            Start();
            Host.PlaceProp("v_corp_bank_pen", new Vector3(300, 300, 30));
            At(300, 301, 30);
            // The deposit prompt shows 1 m from the pen. A wanted player is refused and is paid
            // nothing.
            Assert.Equal("Press ~INPUT_CONTEXT~ to deposit a ~g~Fake Cheque", Host.HelpText);
            Host.Wanted = 1;
            Press(Control.Context);
            Assert.True(Posted("~r~You can't deposit Fake Cheques while wanted by the cops."));
            Assert.Equal(0, Money);

            Host.Wanted = 0;
            Press(Control.Context);
            // A clean deposit spends the cheque. A flagged one gives three stars and no pay;
            // otherwise it pays 12000 to 22000.
            Assert.Equal("0", Saved("FakeCheques"));
            if (Host.Wanted == 3) Assert.Equal(0, Money);
            else Assert.InRange(Money, 12000, 22000);

            Host.Wanted = 0;
            // The third press finds no cheque left; RuleTests covers the limit of three tries a
            // day.
            Press(Control.Context);
            Assert.True(Posted("~r~You don't have any Fake Cheques to deposit."));
        }

        [Fact]
        public void J12_WireTransferPaysEightyFivePercentOnce()
        {
            Ini("[Inventory]\nFleecaLogs=60\nContactUnlocked=True\n");
            Start();
            Host.SetClock(10, 1);
            // Sixty logs allow up to sixty bank runs, and the loop stops at the first withdrawal.
            // Stars are cleared before each run because a failed roll can leave some.
            for (int i = 0; i < 60 && !Posted("withdrew"); i++)
            {
                Host.Wanted = 0;
                ToTheBank();
            }
            Ped mule = Mule;
            // Reads the amount from all posts joined together; for example "withdrew $10000" gives
            // 10000.
            int withdrawn = int.Parse(Regex.Match(string.Concat(Host.Posts), @"withdrew \$(\d+)").Groups[1].Value);
            Host.Frame();
            // One more frame places the Location blip where the payout happens.
            Vector3 spawn = Host.All<Blip>().Single(blip => blip.Name == "Location").Position;

            At(spawn.X, spawn.Y, spawn.Z);
            // Reaching the blip pays 85 percent, rounded. For example 10000 gives 8500, and 10001
            // gives 8500.85, which rounds to 8501.
            int paid = (int)System.Math.Round(withdrawn * 0.85);
            Assert.Equal(paid, Money);
            // Two more frames draw Wire Successful. The payment must not be made twice, and the
            // mule must be gone.
            Host.Frame();
            Host.Frame();
            Assert.Contains("Wire Successful", Host.Drawn);
            Assert.Equal(paid, Money);
            Assert.False(mule.Exists());

            // After 7.1 s of wall time the message must no longer be drawn.
            Thread.Sleep(7100);
            Host.Frame();
            Host.Frame();
            Assert.DoesNotContain("Wire Successful", Host.Drawn);
        }

        [Fact]
        public void J13_PurchasesAreSavedAndLoadedByTheNextStart()
        {
            // Pick(2) buys a 201 dump for 500. Abort saves it, and after Reset the overlay in the
            // next session still shows it.
            Start();
            Money = 500;
            OpenTorMarket();
            Pick(2);
            Host.Abort();

            Host.Reset();
            Start();
            Host.KeyDown(Keys.F7);
            Host.Frame();
            Assert.Contains("1 ~b~201 Dumps~s~", Host.Drawn);
        }

        [Fact]
        public void J14_AbortSavesAndRemovesPropsBlipsAndMule()
        {
            // One log and hour 10 let ZERO spawn a mule, so two peds exist: the player and the
            // mule.
            Ini("[Inventory]\nPrinterOwned=True\nContactUnlocked=True\nFleecaLogs=1\nFakeCheques=2\n");
            Start();
            Host.SetClock(10, 1);
            Call("ZERO");
            Assert.Equal(2, Host.All<Ped>().Count);

            // On Abort, the log spent on the call stays spent and the cheques are kept. All props
            // and blips go, only the player's ped stays, and three cleanup tickers are posted.
            Host.Abort();
            Assert.Equal("2", Saved("FakeCheques"));
            Assert.Equal("0", Saved("FleecaLogs"));
            Assert.Empty(Host.All<Prop>());
            Assert.Empty(Host.All<Blip>());
            Assert.Single(Host.All<Ped>());
            Assert.Equal(3, Host.Posts.Count(post => post.StartsWith("[ticker] Cleaned up ~g~ScamV")));
        }

        [Fact]
        public void J15_HideoutDoorIsUnfrozenNearThePlayer()
        {
            Start();
            // The door at y=50 is 1 m from the player and is expected to be unfrozen; the one at
            // y=60 is 9 m away and stays frozen.
            Prop door = Host.PlaceProp("v_ilev_janitor_frontdoor", new Vector3(50, 50, 30));
            Prop far = Host.PlaceProp("v_ilev_janitor_frontdoor", new Vector3(50, 60, 30));
            At(50, 51, 30);
            Assert.False(door.IsPositionFrozen);
            Assert.True(far.IsPositionFrozen);
        }
    }
}
