using System;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

// The tests share the stand-in's one world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScamV.Tests
{
    /// <summary>
    /// Each test starts from a fresh world, in a working folder of its own that has scripts/. The
    /// steps below are what the game and the player do; the script is only driven through them.
    /// </summary>
    public abstract class Fresh : IDisposable
    {
        protected Fresh()
        {
            Host.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "scamv-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            Directory.SetCurrentDirectory(folder);
        }

        /// <summary>
        /// The script is unloaded in the test's own folder, so it does not clean up and save later,
        /// wherever the process then is.
        /// </summary>
        public void Dispose() => Host.Abort();

        protected static int Money
        {
            get => Game.Player.Money;
            set => Game.Player.Money = value;
        }

        protected static void Ini(string text) => File.WriteAllText("scripts/ScamV.ini", text);

        /// <summary>
        /// An [Inventory] value as the last save wrote it.
        /// </summary>
        protected static string Saved(string key) => ScriptSettings.Load("scripts/ScamV.ini").GetValue("Inventory", key, "");

        protected static void Start()
        {
            new Main();
            Host.Frame();
        }

        protected static bool Posted(string text) => Host.Posts.Any(post => post.Contains(text));

        /// <summary>
        /// Dials a contact on the phone; it answers in the frame that follows.
        /// </summary>
        protected static void Call(string name)
        {
            Host.Call(name);
            Host.Frame();
        }

        protected static void At(float x, float y, float z)
        {
            Game.Player.Character.Position = new Vector3(x, y, z);
            Host.Frame();
        }

        protected static void Press(params Control[] controls)
        {
            Host.Press(controls);
            Host.Frame();
        }

        /// <summary>
        /// Moves the selection of the open menu down, then activates the item.
        /// </summary>
        protected static void Pick(int down)
        {
            for (int i = 0; i < down; i++) Press(Control.FrontendDown);
            Press(Control.FrontendAccept);
        }

        protected static void OpenLaptop()
        {
            At(-109.8f, -6.8f, 70.4f);
            Press(Control.Context);
        }

        protected static void OpenTorMarket()
        {
            OpenLaptop();
            Press(Control.FrontendAccept);
        }

        protected static Ped Mule => Host.All<Ped>().Last();

        /// <summary>
        /// Calls ZERO, goes to the mule's blip and gets into a car there: he joins and gets in.
        /// </summary>
        protected static void PickUpMule()
        {
            Call("ZERO");
            Game.Player.Character.Position = Host.All<Blip>().Last(blip => blip.Name == "Money Mule").Position;
            Host.EnterCar();
            Host.Frame();
            Host.Frame();
        }

        /// <summary>
        /// Picks up the mule and sends him into the first Fleeca bank: the roll is made.
        /// </summary>
        protected static void ToTheBank()
        {
            PickUpMule();
            At(317.968f, -268.9191f, 53.44576f);
            Press(Control.Context);
            Host.Frame();
        }
    }
}
