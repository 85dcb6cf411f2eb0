/*
 * Draws a fixed on-screen inventory panel with the dump, clone card, cheque and bank log counts in
 * two columns. The constructor builds every rectangle and text element once, at fixed scaled
 * positions. Update has to be called each frame: it toggles menuShown from a controller
 * combination, closes the panel on cancel, and while the panel is shown it blocks attack and
 * cinematic controls and draws every element. KeyDown toggles and closes the same flag from
 * keyboard input. UpdateText only rewrites the strings, so the numbers on screen change only when
 * it is called.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI.Elements;
using System.Drawing;
using System.Windows.Forms;
using Control = GTA.Control;

namespace ScamV
{
	public class InventoryMenu
	{
		ScaledText menuTitle;
		ScaledText dumpsTitle;
		ScaledText dumps101Text;
		ScaledText dumps201Text;
		ScaledText clones101Text;
		ScaledText clones101Description;
		ScaledText clones201Text;
		ScaledText clones201Description;
		ScaledText chequesTitle;
		ScaledText blankChequesText;
		ScaledText accountNumbersText;
		ScaledText fakeChequesText;
		ScaledText fakeChequesDescription;
		ScaledText bankLogsTitle;
		ScaledText fleecaLogsText;
		ScaledText fleecaLogsDescription;

		ScaledRectangle backgroundRectangle;
		ScaledRectangle backgroundTitle;

		/// <summary>
		/// Public so other code can read or change it; Update and KeyDown are what flip it here.
		/// </summary>
		public bool menuShown;
		public InventoryMenu()
		{
			//Background
			backgroundRectangle = new ScaledRectangle(new PointF(695, 290), new SizeF(530, 500));
			// Alpha 150 of 255 keeps the game visible through the panel; the title strip shares
			// the same origin at alpha 100, so where it is drawn over the background the top 68
			// units look darker.
			backgroundRectangle.Color = Color.FromArgb(150, 0, 0, 0);
			backgroundTitle = new ScaledRectangle(new PointF(695, 290), new SizeF(530, 68));
			backgroundTitle.Color = Color.FromArgb(100, 0, 0, 0);

			//Menu Title
			menuTitle = new ScaledText(new PointF(960, 295), "ScamV", 1.0f);
			menuTitle.Alignment = GTA.UI.Alignment.Center;
			menuTitle.Font = GTA.UI.Font.Pricedown;

			//Dumps
			dumpsTitle = new ScaledText(new PointF(720, 375), "CLONE CARDS", 0.55f);
			dumpsTitle.Alignment = GTA.UI.Alignment.Left;
			dumpsTitle.Font = GTA.UI.Font.Pricedown;

			// These strings start at zero; UpdateText replaces them with the real counts.
			dumps101Text = new ScaledText(new PointF(720, 405), "0 ~b~101 Dumps~s~", 0.40f);
			dumps101Text.Alignment = GTA.UI.Alignment.Left;

			dumps201Text = new ScaledText(new PointF(720, 435), "0 ~b~201 Dumps~s~", 0.40f);
			dumps201Text.Alignment = GTA.UI.Alignment.Left;

			clones101Text = new ScaledText(new PointF(720, 470), "0 ~g~101 Clone Cards~s~", 0.40f);
			clones101Text.Alignment = GTA.UI.Alignment.Left;

			clones101Description = new ScaledText(new PointF(730, 500), "Swipe at any Store.", 0.40f);
			clones101Description.Alignment = GTA.UI.Alignment.Left;

			clones201Text = new ScaledText(new PointF(720, 535), "0 ~g~201 Clone Cards~s~", 0.40f);
			clones201Text.Alignment = GTA.UI.Alignment.Left;

			clones201Description = new ScaledText(new PointF(730, 565), "Cashout at any ATM.", 0.40f);
			clones201Description.Alignment = GTA.UI.Alignment.Left;

			//Cheques
			chequesTitle = new ScaledText(new PointF(720, 610), "CHEQUES", 0.55f);
			chequesTitle.Alignment = GTA.UI.Alignment.Left;
			chequesTitle.Font = GTA.UI.Font.Pricedown;

			// The /3 here is only the starting text; UpdateText builds the denominators from the
			// limits in ChequesInventory.
			blankChequesText = new ScaledText(new PointF(720, 645), "0/3 ~b~Blank Cheques~s~", 0.40f);
			blankChequesText.Alignment = GTA.UI.Alignment.Left;

			accountNumbersText = new ScaledText(new PointF(720, 675), "0/3 ~b~Account Numbers~s~", 0.40f);
			accountNumbersText.Alignment = GTA.UI.Alignment.Left;

			fakeChequesText = new ScaledText(new PointF(720, 710), "0/3 ~g~Fake Cheques~s~", 0.40f);
			fakeChequesText.Alignment = GTA.UI.Alignment.Left;

			fakeChequesDescription = new ScaledText(new PointF(730, 740), "Deposit at any Fleeca Bank.", 0.40f);
			fakeChequesDescription.Alignment = GTA.UI.Alignment.Left;

			//Bank Logs
			bankLogsTitle = new ScaledText(new PointF(970, 375), "BANK LOGS", 0.55f);
			bankLogsTitle.Alignment = GTA.UI.Alignment.Left;
			bankLogsTitle.Font = GTA.UI.Font.Pricedown;

			fleecaLogsText = new ScaledText(new PointF(970, 405), "0 ~b~Fleeca Logs~s~", 0.40f);
			fleecaLogsText.Alignment = GTA.UI.Alignment.Left;

			// The newline splits the description over two lines beneath the count.
			fleecaLogsDescription = new ScaledText(new PointF(980, 435), "Wire Transfer money\nout of it.", 0.40f);
			fleecaLogsDescription.Alignment = GTA.UI.Alignment.Left;
		}

		public void Update()
		{
			// Holding VehicleDuck and pressing ScriptPadLeft toggles the panel; the just-pressed
			// check is true on one frame only, so holding both does not make the panel flicker.
			if ((Game.IsControlPressed(Control.VehicleDuck)) && (Game.IsControlJustPressed(Control.ScriptPadLeft))) {
				if (!menuShown)
                    menuShown = true;
                else
                    menuShown = false;
			}

			// Cancel only closes the panel; it never opens it.
			if (Game.IsControlJustPressed(Control.FrontendCancel))
			{
				if (menuShown)
					menuShown = false;
			}

			if (menuShown)
			{
				// These disables cover the current frame only, which is why they are repeated on
				// every frame the panel is open, keeping attacks and cinematic camera inputs from
				// firing behind it.
				Game.DisableControlThisFrame(Control.Attack);
				Game.DisableControlThisFrame(Control.Attack2);
				Game.DisableControlThisFrame(Control.MeleeAttack1);
				Game.DisableControlThisFrame(Control.MeleeAttack2);
				Game.DisableControlThisFrame(Control.MeleeAttackAlternate);
				Game.DisableControlThisFrame(Control.MeleeAttackHeavy);
				Game.DisableControlThisFrame(Control.MeleeAttackLight);
				Game.DisableControlThisFrame(Control.CinematicSlowMo);
				Game.DisableControlThisFrame(Control.VehicleCinCam);
				Game.DisableControlThisFrame(Control.VehicleCinematicDownOnly);
				Game.DisableControlThisFrame(Control.VehicleCinematicLeftRight);
				Game.DisableControlThisFrame(Control.VehicleCinematicUpDown);
				Game.DisableControlThisFrame(Control.VehicleCinematicUpOnly);

				//Background
				backgroundRectangle.Draw();
				// Drawn after the background so the title strip lies on top of it; nothing
				// persists between frames, so the panel vanishes as soon as menuShown is false.
				backgroundTitle.Draw();

				//Menu Title
				menuTitle.Draw();

                //Dumps
                dumpsTitle.Draw();
				dumps101Text.Draw();
				dumps201Text.Draw();
				clones101Text.Draw();
				clones101Description.Draw();
				clones201Text.Draw();
				clones201Description.Draw();

				//Cheques
				chequesTitle.Draw();
				blankChequesText.Draw();
				accountNumbersText.Draw();
				fakeChequesText.Draw();
				fakeChequesDescription.Draw();

				//Bank Logs
				bankLogsTitle.Draw();
				fleecaLogsText.Draw();
				fleecaLogsDescription.Draw();
			}
        }

		/// <summary>
		/// Keyboard counterpart of the controller toggle in Update; the toggle key comes in as a
		/// parameter, such as the value IniManager.GetInventoryKey returns.
		/// </summary>
		public void KeyDown(KeyEventArgs e, Keys inventoryKey)
        {
			if (e.KeyCode == inventoryKey) {
				if (!menuShown)
                    menuShown = true;
                else
                    menuShown = false;
			}

			// Backspace only closes; pressing it while the panel is hidden has no effect.
			if (e.KeyCode == Keys.Back)
			{
				if (menuShown)
					menuShown = false;
			}
		}

        /// <summary>
        /// Cheque lines are shown out of their carry limits; the counts are printed as they are, so
        /// a count above its limit would read as, for example, 4/3.
        /// </summary>
        public void UpdateText(DumpsInventory dumpsInventory, ChequesInventory chequesInventory)
		{
			// Counts are written as they stand, with no clamping, so the panel shows exactly what
			// the inventories hold at the moment of the call.
			dumps101Text.Text = dumpsInventory.GetDumps101Count().ToString() + " ~b~101 Dumps~s~";
			dumps201Text.Text = dumpsInventory.GetDumps201Count().ToString() + " ~b~201 Dumps~s~";
			clones101Text.Text = dumpsInventory.GetClone101Count().ToString() + " ~g~101 Clone Cards~s~";
			clones201Text.Text = dumpsInventory.GetClone201Count().ToString() + " ~g~201 Clone Cards~s~";

			blankChequesText.Text = chequesInventory.GetBlankCheques().ToString() + "/" + chequesInventory.maxBlankCheques + " ~b~Blank Cheques~s~";
			accountNumbersText.Text = chequesInventory.GetAccountNumbers().ToString() + "/" + chequesInventory.maxAccountNumbers + " ~b~Account Numbers~s~";
			fakeChequesText.Text = chequesInventory.GetFakeCheques().ToString() + "/" + chequesInventory.maxFakeCheques + " ~g~Fake Cheques~s~";

			fleecaLogsText.Text = chequesInventory.GetFleecaLogs().ToString() + " ~b~Fleeca Logs~s~";
		}
    }
}
