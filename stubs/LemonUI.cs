// LemonUI replacement: a small working menu library in place of LemonUI for Script Hook V .NET v3,
// with the members that src/ calls. ObjectPool.Process works each visible menu with the game's
// frontend controls and draws it, like the overlay's texts, through the game's text commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA;
using GTA.Native;
using GTA.UI;
using LemonUI.Elements;

namespace LemonUI
{
    public interface IProcessable
    {
        bool Visible { get; set; }

        void Process();
    }

    public class ObjectPool
    {
        readonly List<IProcessable> items = new List<IProcessable>();

        public bool AreAnyVisible => items.Any(item => item.Visible);

        public void Add(IProcessable item) => items.Add(item);

        public void Remove(IProcessable item) => items.Remove(item);

        /// <summary>
        /// Works the items that are visible as the frame starts, so a menu opened by another's item
        /// waits for the next frame and is not worked by the same press.
        /// </summary>
        public void Process()
        {
            foreach (IProcessable item in items.Where(item => item.Visible).ToList()) item.Process();
        }
    }
}

namespace LemonUI.Elements
{
    /// <summary>
    /// Positions are on the 1920x1080 layout; the game's text commands take them as fractions.
    /// </summary>
    public class ScaledText
    {
        readonly PointF position;

        public ScaledText(PointF position, string text, float scale)
        {
            this.position = position;
            Text = text;
        }

        public string Text { get; set; }
        public Alignment Alignment { get; set; }
        public GTA.UI.Font Font { get; set; }

        public void Draw() => Draw(Text, position.X, position.Y);

        internal static void Draw(string text, float x, float y)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x / 1920f, y / 1080f);
        }
    }

    public class ScaledRectangle
    {
        readonly PointF position;
        readonly SizeF size;

        public ScaledRectangle(PointF position, SizeF size)
        {
            this.position = position;
            this.size = size;
        }

        public Color Color { get; set; }

        public void Draw()
        {
            Function.Call(Hash.DRAW_RECT, (position.X + size.Width / 2f) / 1920f, (position.Y + size.Height / 2f) / 1080f, size.Width / 1920f, size.Height / 1080f, (int)Color.R, (int)Color.G, (int)Color.B, (int)Color.A);
        }
    }
}

namespace LemonUI.Menus
{
    public class NativeItem
    {
        internal readonly string title;

        public NativeItem(string title) : this(title, "")
        {
        }

        public NativeItem(string title, string description)
        {
            this.title = title;
            Description = description;
        }

        public string Description { get; set; }
        public bool Enabled { get; set; } = true;

        public event EventHandler Activated;

        /// <summary>
        /// A disabled item does nothing when it is activated.
        /// </summary>
        internal void Activate()
        {
            if (Enabled) Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NativeMenu : IProcessable
    {
        readonly string title;
        readonly string subtitle;
        int selected;

        public NativeMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public object Banner { get; set; }
        public List<NativeItem> Items { get; } = new List<NativeItem>();
        public bool Visible { get; set; }

        public void Add(NativeItem item) => Items.Add(item);

        /// <summary>
        /// Up and down move the selection, and go round at either end; accept activates the selected
        /// item; cancel closes the menu. A menu still open is then drawn: its titles, its items with
        /// the selected one marked and disabled ones marked, and the selected item's description.
        /// </summary>
        public void Process()
        {
            if (Game.IsControlJustPressed(GTA.Control.FrontendUp)) selected = (selected + Items.Count - 1) % Items.Count;
            if (Game.IsControlJustPressed(GTA.Control.FrontendDown)) selected = (selected + 1) % Items.Count;
            if (Game.IsControlJustPressed(GTA.Control.FrontendAccept)) Items[selected].Activate();
            if (Game.IsControlJustPressed(GTA.Control.FrontendCancel)) Visible = false;
            if (!Visible) return;

            ScaledText.Draw(title, 100, 100);
            ScaledText.Draw(subtitle, 100, 180);
            for (int i = 0; i < Items.Count; i++)
            {
                ScaledText.Draw((i == selected ? "> " : "  ") + Items[i].title + (Items[i].Enabled ? "" : " (disabled)"), 100, 220 + 38 * i);
            }
            ScaledText.Draw(Items[selected].Description, 100, 230 + 38 * Items.Count);
        }
    }
}

namespace LemonUI.Scaleform
{
    public enum MessageType
    {
        Customizable,
    }

    /// <summary>
    /// A full-screen message, drawn by the pool while it is visible.
    /// </summary>
    public class BigMessage : IProcessable
    {
        readonly string title;
        readonly string message;

        public BigMessage(string title, string message)
        {
            this.title = title;
            this.message = message;
        }

        public int TextColor { get; set; }
        public int BackgroundColor { get; set; }
        public MessageType Type { get; set; }
        public bool Visible { get; set; }

        public void Process()
        {
            ScaledText.Draw(title, 960, 400);
            ScaledText.Draw(message, 960, 480);
        }
    }
}
