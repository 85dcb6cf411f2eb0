/*
 * Builds a bannerless LemonUI menu with three items; Initialize must run before menu is read,
 * because the constructor leaves it null.
 */
using LemonUI;
using LemonUI.Menus;


namespace ScamV
{
	public class RegisterMenu
    {
		public NativeMenu menu;

		public RegisterMenu() { }

		public void Initialize()
		{
			menu = new NativeMenu("ScamV", "Register")
			{
				Banner = null
			};

			//01 - Use Clone 101 Card
			menu.Add(new NativeItem("Use ~g~Clone Card", "Buy ~b~Gift Cards~s~ using a ~g~101 Clone Card"));

			//02 - Install Skimmer
			menu.Add(new NativeItem("Install ~g~Skimmer~s~", "Coming soon ..."));

			//03 - Exit
			menu.Add(new NativeItem("Exit"));
		}
    }
}
