// Game stand-in: not the game, and not Script Hook V .NET v3, only what lets the script run without
// them. It holds the members of the namespaces GTA, GTA.Math, GTA.Native, GTA.UI and GTA.Chrono that
// src/ calls, keeps the state that the script writes and reads back, does on the next frame what the
// game's own AI would do where a job waits for it, and writes tickers, feed posts, subtitles and help
// text to standard output. Host is the game's own side: frames, keys, controls, the car, the clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Chrono;
using GTA.Math;
using GTA.Native;
using iFruitAddon2;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static Vector3 operator *(Vector3 vector, float scale) => new Vector3(vector.X * scale, vector.Y * scale, vector.Z * scale);

        public float DistanceTo(Vector3 position)
        {
            Vector3 d = this - position;
            return (float)System.Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##} {2:0.##}", X, Y, Z);
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        CLEAR_PED_TASKS,
        DRAW_RECT,
        END_TEXT_COMMAND_DISPLAY_HELP,
        END_TEXT_COMMAND_DISPLAY_TEXT,
        END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        FREEZE_ENTITY_POSITION,
        GET_PED_GROUP_INDEX,
        GET_PLAYER_WANTED_LEVEL,
        HAS_ANIM_DICT_LOADED,
        PLAY_PED_AMBIENT_SPEECH_AND_CLONE_NATIVE,
        PLAY_SOUND_FRONTEND,
        REQUEST_ANIM_DICT,
        SET_PED_AS_GROUP_MEMBER,
        SET_PED_NEVER_LEAVES_GROUP,
        SET_PLAYER_CONTROL,
        SET_PLAYER_INVISIBLE_LOCALLY,
        SET_PLAYER_WANTED_LEVEL,
        SET_PLAYER_WANTED_LEVEL_NOW,
        TASK_START_SCENARIO_IN_PLACE,
    }

    public sealed class InputArgument
    {
        internal readonly object value;

        InputArgument(object value)
        {
            this.value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        // An entity goes to the game as its handle; a null entity is handle 0, which no entity has.
        public static implicit operator InputArgument(Entity value) => new InputArgument(value == null ? 0 : value.Handle);
    }

    /// <summary>
    /// The natives that the script reads back keep their state here; the text commands collect their
    /// strings for the frame; every other hash is accepted and does nothing.
    /// </summary>
    public static class Function
    {
        static string text = "";

        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object[] args = arguments.Select(a => a.value).ToArray();
            object result = null;
            switch (hash)
            {
                case Hash.GET_PLAYER_WANTED_LEVEL:
                    result = Host.Wanted;
                    break;
                case Hash.SET_PLAYER_WANTED_LEVEL:
                    Host.Wanted = (int)args[1];
                    break;
                case Hash.REQUEST_ANIM_DICT:
                    Host.animDicts.Add((string)args[0]);
                    break;
                case Hash.HAS_ANIM_DICT_LOADED:
                    result = Host.animDicts.Contains((string)args[0]);
                    break;
                case Hash.GET_PED_GROUP_INDEX:
                    result = Find<Ped>(args[0])?.group ?? -1;
                    break;
                case Hash.SET_PED_AS_GROUP_MEMBER:
                    if (Find<Ped>(args[0]) is Ped member) member.group = (int)args[1];
                    break;
                case Hash.CLEAR_PED_TASKS:
                    if (Find<Ped>(args[0]) is Ped ped) ped.task = null;
                    break;
                case Hash.FREEZE_ENTITY_POSITION:
                    if (Find<Entity>(args[0]) is Entity entity) entity.IsPositionFrozen = (bool)args[1];
                    break;
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
                case Hash.BEGIN_TEXT_COMMAND_THEFEED_POST:
                    text = "";
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    text += (string)args[0];
                    break;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    Host.HelpText = text;
                    break;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    Host.drawn.Add(text);
                    break;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT:
                    Host.Post("[feed] " + args[4] + " - " + args[5] + ": " + text);
                    result = Host.Posts.Count;
                    break;
            }
            return result is T value ? value : default(T);
        }

        static T Find<T>(object handle) where T : Entity => World.objects.OfType<T>().FirstOrDefault(e => e.Handle == (int)handle);
    }
}

namespace GTA.UI
{
    public enum Alignment
    {
        Left,
        Center,
    }

    public enum Font
    {
        ChaletLondon,
        Pricedown,
    }

    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage) => Host.Post("[ticker] " + message);
    }

    public static class Screen
    {
        /// <summary>
        /// Written out when it differs from the subtitle of the frame before, not every frame.
        /// </summary>
        public static void ShowSubtitle(string message, int duration)
        {
            if (message != Host.lastSubtitle) Console.WriteLine("[subtitle] " + message);
            Host.subtitle = message;
        }
    }
}

namespace GTA.Chrono
{
    public static class GameClock
    {
        public static int Hour { get; internal set; } = 12;
        public static int Day { get; internal set; } = 1;
    }
}

namespace GTA
{
    public enum Control
    {
        Attack,
        Attack2,
        CinematicSlowMo,
        Context,
        FrontendAccept,
        FrontendCancel,
        FrontendDown,
        FrontendUp,
        MeleeAttack1,
        MeleeAttack2,
        MeleeAttackAlternate,
        MeleeAttackHeavy,
        MeleeAttackLight,
        PhoneDown,
        ScriptPadLeft,
        VehicleCinCam,
        VehicleCinematicDownOnly,
        VehicleCinematicLeftRight,
        VehicleCinematicUpDown,
        VehicleCinematicUpOnly,
        VehicleDuck,
    }

    public enum AnimationFlags
    {
        None,
        Loop,
    }

    public enum BlipSprite
    {
        Standard = 1,
        Friend,
        Laptop,
    }

    public enum BlipColor
    {
        WhiteNotPure,
        Green,
    }

    public enum PedHash : uint
    {
    }

    public struct RelationshipGroup
    {
    }

    /// <summary>
    /// A prop's model by its name, a ped's by its hash.
    /// </summary>
    public struct Model
    {
        readonly uint hash;

        public Model(string name)
        {
            Name = name.ToLowerInvariant();
            hash = 0;
        }

        public Model(PedHash hash)
        {
            Name = null;
            this.hash = (uint)hash;
        }

        public string Name { get; }

        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator Model(PedHash hash) => new Model(hash);
    }

    public abstract class Script
    {
        protected Script()
        {
            Host.scripts.Add(this);
        }

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        /// <summary>
        /// In the game this yields to the game for a while; here it returns at once.
        /// </summary>
        public static void Wait(int ms)
        {
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// An ini file: [Section] lines and Key=Value lines. Sections and keys are found whatever their
    /// case, and Save writes back every section, the ones not changed too.
    /// </summary>
    public sealed class ScriptSettings
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        ScriptSettings(string path)
        {
            this.path = path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings(filename);
            if (!File.Exists(settings.path)) return settings;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(settings.path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = settings.Section(line.Substring(1, line.Length - 2).Trim());
                else if (section != null && equals > 0)
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            if (!sections.TryGetValue(section, out var keys) || !keys.TryGetValue(name, out string value)) return defaultvalue;
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return defaultvalue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            Section(section)[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            string folder = Path.GetDirectoryName(path);
            if (folder != "") Directory.CreateDirectory(folder);
            var lines = new List<string>();
            foreach (var section in sections)
            {
                lines.Add("[" + section.Key + "]");
                lines.AddRange(section.Value.Select(key => key.Key + "=" + key.Value));
            }
            File.WriteAllLines(path, lines);
        }

        Dictionary<string, string> Section(string name)
        {
            if (!sections.TryGetValue(name, out var section))
                sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return section;
        }
    }

    /// <summary>
    /// What the world holds: an object exists from its creation until it is deleted.
    /// </summary>
    public abstract class PoolObject
    {
        static int nextHandle = 1;

        protected PoolObject()
        {
            Handle = nextHandle++;
            World.objects.Add(this);
        }

        public int Handle { get; }

        public bool Exists() => World.objects.Contains(this);

        public void Delete() => World.objects.Remove(this);
    }

    public abstract class Entity : PoolObject
    {
        Vector3 position;

        internal Entity(Model model, Vector3 position, float heading)
        {
            Model = model;
            this.position = position;
            Heading = heading;
        }

        public Model Model { get; }
        public float Heading { get; set; }
        public bool IsPositionFrozen { get; set; }

        public virtual Vector3 Position
        {
            get => position;
            set => position = value;
        }

        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180.0;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0f);
            }
        }

        /// <summary>
        /// The game may then remove the entity when it likes; this stand-in keeps it.
        /// </summary>
        public void MarkAsNoLongerNeeded()
        {
        }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Vector3 position) : base(new Model("car"), position, 0f)
        {
        }

        public bool IsHornActive => Host.horn && this == Game.Player.Character.CurrentVehicle;

        /// <summary>
        /// The stand-in's cars move only when the host moves them, so there is nothing to halt.
        /// </summary>
        public void BringToHalt(float distance, int duration, bool controlVerticalVelocity)
        {
        }

        public void StopBringingToHalt()
        {
        }
    }

    public sealed class Ped : Entity
    {
        internal int group = -1;
        internal string task;
        internal Vector3 target;

        internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
            Task = new TaskInvoker(this);
        }

        public TaskInvoker Task { get; }
        public Vehicle CurrentVehicle { get; internal set; }
        public bool IsAlive { get; private set; } = true;
        public int Money { get; set; }
        public bool BlockPermanentEvents { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }

        /// <summary>
        /// A ped in a car is where the car is.
        /// </summary>
        public override Vector3 Position
        {
            get => CurrentVehicle != null ? CurrentVehicle.Position : base.Position;
            set
            {
                if (CurrentVehicle != null) CurrentVehicle.Position = value;
                else base.Position = value;
            }
        }

        public bool IsInVehicle() => CurrentVehicle != null;

        public bool IsSittingInVehicle() => CurrentVehicle != null;

        public void Kill() => IsAlive = false;
    }

    /// <summary>
    /// The tasks that the stand-in's AI carries out on the next frame (see Host.Frame).
    /// </summary>
    public sealed class TaskInvoker
    {
        readonly Ped ped;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        public void PlayAnimation(string animDict, string animName, float speed, int duration, AnimationFlags flags)
        {
        }

        public void FollowNavMeshTo(Vector3 position)
        {
            ped.task = "go";
            ped.target = position;
        }

        public void StandStill(int duration)
        {
            ped.task = "stand";
        }

        public void FleeFrom(Ped fleeFrom)
        {
            ped.task = "flee";
            ped.target = fleeFrom.Position;
        }
    }

    public sealed class Blip : PoolObject
    {
        internal Blip(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; set; }
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }
        public bool ShowRoute { get; set; }
        public bool IsShortRange { get; set; }
        public int Alpha { get; set; } = 255;
    }

    public static class World
    {
        internal static readonly List<PoolObject> objects = new List<PoolObject>();

        public static Blip CreateBlip(Vector3 position) => new Blip(position);

        public static Prop CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround) => new Prop(model, position, rotation.Z);

        public static Ped CreatePed(Model model, Vector3 position, float heading) => new Ped(model, position, heading);

        public static Prop GetClosestProp(Vector3 position, float radius, params Model[] models)
        {
            return objects.OfType<Prop>()
                .Where(prop => models.Contains(prop.Model) && prop.Position.DistanceTo(position) <= radius)
                .OrderBy(prop => prop.Position.DistanceTo(position))
                .FirstOrDefault();
        }
    }

    public sealed class Player
    {
        internal Player()
        {
            Character = new Ped(default(Model), default(Vector3), 0f) { group = 0 };
        }

        public int Handle => 0;
        public int Money { get; set; }
        public Ped Character { get; }
    }

    public static class Game
    {
        public static Player Player { get; internal set; } = new Player();

        public static bool IsControlJustPressed(Control control) => Host.pressed.Contains(control);

        public static bool IsControlPressed(Control control) => Host.pressed.Contains(control);

        public static void DisableControlThisFrame(Control control)
        {
        }
    }

    /// <summary>
    /// The game's side, used by the example and the tests: it runs the scripts' frames and raises their
    /// events, presses controls, moves the player, and reports the last frame.
    /// </summary>
    public static class Host
    {
        internal static readonly List<Script> scripts = new List<Script>();
        internal static readonly HashSet<Control> pressed = new HashSet<Control>();
        internal static readonly HashSet<string> animDicts = new HashSet<string>();
        internal static readonly List<string> drawn = new List<string>();
        internal static bool horn;
        internal static string subtitle;
        internal static string lastSubtitle;
        static string lastHelpText = "";

        public static int Wanted { get; set; }
        /// <summary>Every ticker and feed post since the world was started.</summary>
        public static List<string> Posts { get; } = new List<string>();
        /// <summary>The text drawn in the last frame.</summary>
        public static IReadOnlyList<string> Drawn => drawn;
        /// <summary>The help text of the last frame, or "".</summary>
        public static string HelpText { get; internal set; } = "";

        /// <summary>
        /// A fresh world: no script, no entity but the player on foot at 0 0 0 with no money, noon of
        /// day 1, no wanted level.
        /// </summary>
        public static void Reset()
        {
            scripts.Clear();
            World.objects.Clear();
            Game.Player = new Player();
            Wanted = 0;
            GameClock.Hour = 12;
            GameClock.Day = 1;
            pressed.Clear();
            animDicts.Clear();
            drawn.Clear();
            Posts.Clear();
            HelpText = lastHelpText = "";
            CustomiFruit.dialed = null;
        }

        /// <summary>
        /// One frame: the AI acts on the tasks given in the frame before, then every script's Tick
        /// runs; what was pressed, honked or dialed for this frame is then let go.
        /// </summary>
        public static void Frame()
        {
            foreach (Ped ped in World.objects.OfType<Ped>().ToList()) Act(ped);
            drawn.Clear();
            HelpText = "";
            foreach (Script script in scripts.ToList()) script.RaiseTick();
            pressed.Clear();
            horn = false;
            if (CustomiFruit.dialed != null) Console.WriteLine("[phone] nobody answers " + CustomiFruit.dialed);
            CustomiFruit.dialed = null;
            if (HelpText != lastHelpText && HelpText != "") Console.WriteLine("[help] " + HelpText);
            lastHelpText = HelpText;
            lastSubtitle = subtitle;
            subtitle = null;
        }

        public static void KeyDown(Keys key)
        {
            foreach (Script script in scripts.ToList()) script.RaiseKeyDown(key);
        }

        /// <summary>
        /// The scripts are unloaded: each gets its Aborted event.
        /// </summary>
        public static void Abort()
        {
            foreach (Script script in scripts.ToList()) script.RaiseAborted();
            scripts.Clear();
        }

        /// <summary>
        /// The controls are just pressed, and held, in the next frame.
        /// </summary>
        public static void Press(params Control[] controls) => pressed.UnionWith(controls);

        public static void Honk() => horn = true;

        /// <summary>
        /// The player gets into a new car where he stands.
        /// </summary>
        public static void EnterCar()
        {
            Ped me = Game.Player.Character;
            if (!me.IsInVehicle()) me.CurrentVehicle = new Vehicle(me.Position);
        }

        public static void LeaveCar()
        {
            Ped me = Game.Player.Character;
            Vector3 position = me.Position;
            me.CurrentVehicle = null;
            me.Position = position;
        }

        /// <summary>
        /// A prop of the map, which stays where it is put: frozen.
        /// </summary>
        public static Prop PlaceProp(string model, Vector3 position) => new Prop(model, position, 0f) { IsPositionFrozen = true };

        public static void SetClock(int hour, int day)
        {
            GameClock.Hour = hour;
            GameClock.Day = day;
        }

        /// <summary>
        /// Dials a contact: the phone that holds it answers in its Update in the next frame.
        /// </summary>
        public static void Call(string name) => CustomiFruit.dialed = name;

        public static List<T> All<T>() where T : PoolObject => World.objects.OfType<T>().ToList();

        internal static void Post(string text)
        {
            Posts.Add(text);
            Console.WriteLine(text);
        }

        /// <summary>
        /// What the game's AI does for a ped: one that goes somewhere leaves any car and is there; one
        /// that flees moves 5 m away from what it flees; a member of the player's group with no task
        /// gets into the player's car when it is within 20 m of it.
        /// </summary>
        static void Act(Ped ped)
        {
            Ped me = Game.Player.Character;
            if (ped == me || !ped.IsAlive) return;
            if (ped.task == "go")
            {
                ped.CurrentVehicle = null;
                ped.Position = ped.target;
            }
            else if (ped.task == "flee")
            {
                ped.CurrentVehicle = null;
                Vector3 away = ped.Position - ped.target;
                float length = away.DistanceTo(default(Vector3));
                ped.Position += length > 0f ? away * (5f / length) : new Vector3(5f, 0f, 0f);
            }
            else if (ped.task == null && ped.group == me.group && me.IsInVehicle() && ped.Position.DistanceTo(me.Position) < 20f)
            {
                ped.CurrentVehicle = me.CurrentVehicle;
            }
        }
    }
}
