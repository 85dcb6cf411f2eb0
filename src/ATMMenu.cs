/*
 * Builds a bannerless LemonUI menu with three ATM entries: using a clone card, a skimmer entry
 * marked as coming soon, and logout; call Initialize before using menu.
 */
using LemonUI.Menus;

namespace ScamV
{
    public class ATMMenu
    {
        public NativeMenu menu;

        public void Initialize()
        {
            menu = new NativeMenu("ScamV", "ATM")
            {
                Banner = null,
            };
            menu.Add(new NativeItem("Use ~g~Clone Card", "Withdraw cash from a ~g~201 Clone Card"));
            menu.Add(new NativeItem("Install ~g~Skimmer~s~", "Coming soon ..."));
            menu.Add(new NativeItem("Logout"));
        }
    }
}
