/*
 * Keeps four counters, 101 and 201 dumps plus the clone cards made from them, and turns cash into
 * dumps and dumps into clone cards. BuyDumps takes a fixed price from the player's money and adds
 * one dump. CloneCard plays a timed encoding scene at the laptop spot, then moves one unit from a
 * dumps counter to the matching clone counter. The counters are private, so besides the
 * constructor and Reset they change only through the Set, Add and Remove helpers, which ignore
 * amounts of zero or less. CloneCard blocks with Script.Wait, so it has to be called from a
 * running script.
 */
using GTA;
using GTA.Native;
using GTA.Math;
using GTA.UI;
using System.Threading.Tasks;
using System.Windows.Forms;
using LemonUI;

namespace ScamV
{
	public class DumpsInventory
    {
		/// <summary>
		/// Only the methods below write these counters; Remove refuses any amount larger than the
		/// current count, so a count is never taken below zero.
		/// </summary>
		private int dumps101Count;
        private int dumps201Count;
		private int clone101Count;
        private int clone201Count;
		/// <summary>
		/// Animation dictionary for the hacking scene; CloneCard requests it and polls until it is
		/// loaded before playing the loop and outro clips from it.
		/// </summary>
		string animDict = "anim@heists@humane_labs@emp@hack_door";
		/// <summary>
		/// The constructor overwrites both prices, 100 for a 101 dump and 500 for a 201 dump, so
		/// these 0 initial values never take effect.
		/// </summary>
		int price101 = 0;
		int price201 = 0;
		/// <summary>
		/// Position and heading the player is moved to while encoding, about a metre from laptopPos
		/// in the Laptop class.
		/// </summary>
		Vector3 frontLaptopCoords = new Vector3(-110.4757f, -7.346715f, 69.51965f);
		float frontLaptopHeading = 306.267f;


		public DumpsInventory()
        {
            dumps101Count = 0;
            dumps201Count = 0;
			clone101Count = 0;
			clone201Count = 0;
			price101 = 100;
			price201 = 500;
        }
		/// <summary>
		/// Only 101 and 201 are handled; any other type does nothing, with no sound or message.
		/// With 250 cash, a 201 dump at 500 fails and the cash stays 250, while a 101 dump leaves
		/// 150 and adds one dump.
		/// </summary>
		public void BuyDumps(int type)
        {
			if (type == 101)
			{
				if (Game.Player.Money >= price101)
				{
					Game.Player.Money = Game.Player.Money - price101;

					AddDumps101(1);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
				}
				else
				{
					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);

					Notification.PostTicker("~r~You don't have enough money", true, true);
				}
			}
			else if (type == 201)
			{
				if (Game.Player.Money >= price201)
				{
					Game.Player.Money = Game.Player.Money - price201;

					AddDumps201(1);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);
				}
				else
				{
					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);

					Notification.PostTicker("~r~You don't have enough money", true, true);
				}
			}
		}
		/// <summary>
		/// The counts change only after the scene ends, so the method blocks for 750 ms plus 2500
		/// ms, on top of the dictionary load. Any type other than 101 or 201 does nothing.
		/// </summary>
		public void CloneCard(int type)
        {
			if (type == 101)
            {
				if (GetDumps101Count() > 0)
				{
					// The clips played below come from this dictionary, so the loop that follows
					// waits in 10 ms steps until it reports as loaded.
					Function.Call(Hash.REQUEST_ANIM_DICT, animDict);

					while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict)) Script.Wait(10);

					Notification.PostTicker("Encoding ~b~101 dumps~s~ on ~g~Clone Card~s~ ...", true, true);

					// Control is taken away and the character frozen at the laptop spot for the
					// whole scene; both are restored after the outro, with the freeze released
					// first.
					Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 2);

					Game.Player.Character.Position = frontLaptopCoords;
					Game.Player.Character.Heading = frontLaptopHeading;
					Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Click_Special", "WEB_NAVIGATION_SOUNDS_PHONE", 0);

					// The looping clip has no end of its own (-1), so it is replaced after 750 ms
					// by the outro, whose 2500 ms duration matches the wait after it.
					Game.Player.Character.Task.PlayAnimation(animDict, "hack_loop", 8, -1, AnimationFlags.Loop);

					Script.Wait(750);

					Game.Player.Character.Task.PlayAnimation(animDict, "hack_outro", 8, 2500, AnimationFlags.None);

					Script.Wait(2500);

					Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);

					Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 2);

					Notification.PostTicker("x1 ~g~101 Clone Card~s~ encoded successfully!", true, true);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);

					// The return value is not checked; the count was found above zero before the
					// scene began.
					RemoveDumps101(1);

					AddClone101(1);
				}
				else
				{
					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);

					Notification.PostTicker("~r~You don't have any 101 Dumps", true, true);
				}
			}
			else if (type == 201)
			{

				// Same sequence as the 101 branch, differing only in the counters and the
				// messages.
				if (GetDumps201Count() > 0)
				{
					Function.Call(Hash.REQUEST_ANIM_DICT, animDict);

					while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict)) Script.Wait(10);

					Notification.PostTicker("Encoding ~b~201 dumps~s~ on ~g~Clone Card~s~ ...", true, true);

					Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, false, 2);

					Game.Player.Character.Position = frontLaptopCoords;
					Game.Player.Character.Heading = frontLaptopHeading;
					Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, true);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Click_Special", "WEB_NAVIGATION_SOUNDS_PHONE", 0);

					Game.Player.Character.Task.PlayAnimation(animDict, "hack_loop", 8, -1, AnimationFlags.Loop);

					Script.Wait(750);

					Game.Player.Character.Task.PlayAnimation(animDict, "hack_outro", 8, 2500, AnimationFlags.None);

					Script.Wait(2500);

					Function.Call(Hash.FREEZE_ENTITY_POSITION, Game.Player.Character.Handle, false);

					Function.Call(Hash.SET_PLAYER_CONTROL, Game.Player.Handle, true, 2);

					Notification.PostTicker("x1 ~g~201 Clone Card~s~ encoded successfully!", true, true);

					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "LOCAL_PLYR_CASH_COUNTER_COMPLETE", "DLC_HEISTS_GENERAL_FRONTEND_SOUNDS", 0);

					RemoveDumps201(1);

					AddClone201(1);
				}
				else
				{
					Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_AMMO_SHOP_SOUNDSET", 2);

					Notification.PostTicker("~r~You don't have any 201 Dumps", true, true);
				}
			}
		}

		/// <summary>
		/// Values of 0 or less are ignored, so setting 0 leaves the old count in place; a saved 0
		/// loaded through IniManager.LoadInventory keeps whatever count is already held.
		/// </summary>
		public void SetDumps101(int amount)
        {
            if (amount > 0)
                dumps101Count = amount;
        }

        public void AddDumps101(int amount)
        {
            if (amount > 0)
                dumps101Count += amount;
        }

        public void SetDumps201(int amount)
        {
            if (amount > 0)
                dumps201Count = amount;
        }

        public void AddDumps201(int amount)
        {
            if (amount > 0)
                dumps201Count += amount;
        }

        /// <summary>
        /// Removes only when the whole amount is available: with 2 dumps, removing 3 returns false
        /// and leaves 2, while removing 2 returns true and leaves 0.
        /// </summary>
        public bool RemoveDumps101(int amount)
        {
            if (amount > 0 && dumps101Count >= amount)
            {
                dumps101Count -= amount;
                return true;
            }
            return false;
        }

        public bool RemoveDumps201(int amount)
        {
            if (amount > 0 && dumps201Count >= amount)
            {
                dumps201Count -= amount;
                return true;
            }
            return false;
        }

        public int GetDumps101Count()
        {
            return dumps101Count;
        }

        public int GetDumps201Count()
        {
            return dumps201Count;
        }

		/// <summary>
		/// Same rule as the dumps setters: a value of 0 or less leaves the current count unchanged.
		/// </summary>
		public void SetClone101(int amount)
        {
            if (amount > 0)
                clone101Count = amount;
        }

        public void AddClone101(int amount)
        {
            if (amount > 0)
                clone101Count += amount;
        }

        public void SetClone201(int amount)
        {
            if (amount > 0)
                clone201Count = amount;
        }

        public void AddClone201(int amount)
        {
            if (amount > 0)
                clone201Count += amount;
        }

        /// <summary>
        /// Same all-or-nothing rule as the dumps removers: false and no change when the amount is
        /// not positive or exceeds the count.
        /// </summary>
        public bool RemoveClone101(int amount)
        {
            if (amount > 0 && clone101Count >= amount)
            {
                clone101Count -= amount;
                return true;
            }
            return false;
        }

        public bool RemoveClone201(int amount)
        {
            if (amount > 0 && clone201Count >= amount)
            {
                clone201Count -= amount;
                return true;
            }
            return false;
        }

        public int GetClone101Count()
        {
            return clone101Count;
        }

        public int GetClone201Count()
        {
            return clone201Count;
        }

		/// <summary>
		/// The setters cannot write 0, so this is the way to clear all four counts in one step.
		/// </summary>
		public void Reset()
		{
            dumps101Count = 0;
            dumps201Count = 0;
            clone101Count = 0;
            clone201Count = 0;
        }
    }
}
