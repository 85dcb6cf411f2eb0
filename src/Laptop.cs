/*
 * Puts the hideout laptop and three card props at fixed world positions and marks the spot with a
 * map blip. The constructor creates the blip right away. CreateProp spawns each prop only when its
 * handle is null or the entity no longer exists, so repeated calls keep one of each instead of
 * stacking copies. Cleanup deletes the blip and each prop that still exists, then posts a ticker
 * message.
 */
using GTA;
using GTA.Native;
using GTA.UI;
using GTA.Math;

namespace ScamV
{
    public class Laptop
    {
        /// <summary>
        /// Public handles; CreateProp and Cleanup check each one for null and existence before
        /// using it.
        /// </summary>
        public Prop laptopProp;
        public Prop fleecaCardProp;
        public Prop mazeCardProp;
        public Prop cluckinCardProp;
        Blip safespotBlip;

        /// <summary>
        /// Each position and rotation pair goes straight to World.CreateProp, with rotations in
        /// degrees.
        /// </summary>
        public Vector3 laptopPos = new Vector3(-109.8215f, -6.8397f, 70.3637f);
        public Vector3 laptopRot = new Vector3(0.0000f, 0.0000f, -52.7084f);

        public Vector3 fleecaCardPos = new Vector3(-109.9437f, -6.6194f, 70.3357f);
        public Vector3 fleecaCardRot = new Vector3(-90.0000f, 30.2266f, 0.0000f);

        public Vector3 mazeCardPos = new Vector3(-109.6708f, -7.0732f, 70.3468f);
        public Vector3 mazeCardRot = new Vector3(0.000f, 0.0000f, -45.7787f);

        public Vector3 cluckinCardPos = new Vector3(-109.5568f, -6.9875f, 70.3634f);
        public Vector3 cluckinCardRot = new Vector3(0.000f, 0.0000f, 10.1920f);

        public Laptop()
        {
            safespotBlip = World.CreateBlip(laptopPos);
            // The sprite, colour, name and route settings are applied only if the game actually
            // created the blip.
            if (safespotBlip.Exists())
            {
                safespotBlip.Sprite = BlipSprite.Laptop;
                safespotBlip.Color = BlipColor.WhiteNotPure;
                safespotBlip.Name = "Hideout";
                safespotBlip.ShowRoute = false;
            }
        }

		/// <summary>
		/// Each prop is checked on its own, so if one of the four is gone only that one is created
		/// again.
		/// </summary>
		public void CreateProp()
        {
            if (laptopProp == null || !laptopProp.Exists())
            {
                laptopProp = World.CreateProp(new Model("xm_prop_x17_laptop_lester_01"), laptopPos, laptopRot, false, false);
            }

            if (fleecaCardProp == null || !fleecaCardProp.Exists())
            {
                fleecaCardProp = World.CreateProp(new Model("prop_cs_credit_card"), fleecaCardPos, fleecaCardRot, false, false);
            }

            if (mazeCardProp == null || !mazeCardProp.Exists())
            {
                mazeCardProp = World.CreateProp(new Model("m23_2_prop_m32_mazebankcard_01a"), mazeCardPos, mazeCardRot, false, false);
            }

            if (cluckinCardProp == null || !cluckinCardProp.Exists())
            {
                cluckinCardProp = World.CreateProp(new Model("m23_2_prop_m32_cbkeycard_01a"), cluckinCardPos, cluckinCardRot, false, false);
            }
        }

		/// <summary>
		/// The null checks cover props that were never created because CreateProp had not been
		/// called yet.
		/// </summary>
		public void Cleanup()
		{
			if (safespotBlip != null && safespotBlip.Exists())
			{
				safespotBlip.Alpha = 0;
				safespotBlip.Delete();
			}

			if (laptopProp != null && laptopProp.Exists())
				laptopProp.Delete();

			if (fleecaCardProp != null && fleecaCardProp.Exists())
				fleecaCardProp.Delete();

			if (mazeCardProp != null && mazeCardProp.Exists())
				mazeCardProp.Delete();

			if (cluckinCardProp != null && cluckinCardProp.Exists())
				cluckinCardProp.Delete();

			Notification.PostTicker("Cleaned up ~g~ScamV~w~.Laptop script", true, true);
		}
	}
}
