// Stand-in for the game and the API of its C# script runner (namespaces GTA, GTA.Math, GTA.Native).
// The game cannot run here: this keeps a small world in memory (the player, vehicles, streets, blips,
// markers drawn this frame, notifications) with only the members the script calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GTA.Math;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public override string ToString() { return "X:" + X + " Y:" + Y + " Z:" + Z; }
    }
}

namespace GTA
{
    public enum MarkerType { UpsideDownCone = 0 }
    public enum VehicleNeonLight { Left, Right, Front, Back }
    public enum VehicleWheelType { }
    public enum VehicleColor { }
    public enum VehicleWindowTint { }
    public enum NumberPlateType { }
    public enum VehicleMod { }

    /// <summary>A script the runner loads: it raises Tick every frame and the key events, and calls
    /// Dispose when it unloads the script.</summary>
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        protected virtual void Dispose(bool dispose) { }

        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }

        internal void RaiseKey(Keys key, bool down)
        {
            var handler = down ? KeyDown : KeyUp;
            if (handler != null) handler(this, new KeyEventArgs(key));
        }

        internal void Unload() { Dispose(true); }
    }

    public static class Game
    {
        public static Player Player { get; internal set; }
        internal static TextReader Input;
        internal static Keys HeldKey = Keys.None;

        /// <summary>
        /// Only the single key the runner holds for one frame counts as pressed here, unlike the
        /// game, which reports every key that is physically down.
        /// </summary>
        public static bool IsKeyPressed(Keys key) { return key == HeldKey; }

        /// <summary>The on-screen keyboard: the next line typed, the prefilled text when it is empty,
        /// cut to maxLength characters.</summary>
        public static string GetUserInput(string defaultText, int maxLength)
        {
            Console.WriteLine("Keyboard (at most " + maxLength + " characters, empty keeps \"" + defaultText + "\"):");
            string text = Input.ReadLine();
            if (string.IsNullOrEmpty(text)) text = defaultText;
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class Entity
    {
        /// <summary>
        /// Exists only checks this in-memory list, which every constructor joins, rather than the
        /// game's entity handles.
        /// </summary>
        public Entity() { World.Entities.Add(this); }

        public Vector3 Position { get; set; }

        public bool Exists() { return World.Entities.Contains(this); }
    }

    public class Ped : Entity
    {
        public float Heading { get; set; }
        public Vehicle CurrentVehicle { get; set; }
    }

    public struct Model
    {
        /// <summary>The game's hash of a model name: Jenkins' one-at-a-time hash of the lower-case name.</summary>
        public Model(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            Hash = unchecked((int)hash);
        }

        public int Hash { get; }
    }

    public class Vehicle : Entity
    {
        readonly HashSet<VehicleNeonLight> neons = new HashSet<VehicleNeonLight>();
        internal readonly HashSet<int> Extras = new HashSet<int>();
        internal readonly HashSet<int> Toggles = new HashSet<int>();
        internal readonly Dictionary<int, int> Mods = new Dictionary<int, int>();
        internal int ModKit = -1;

        public Vehicle(string model)
        {
            Model = new Model(model);
            // DisplayName and FriendlyName are built from the model name given, so "elegy" gives
            // ELEGY and Elegy, rather than coming from the game's vehicle tables.
            DisplayName = model.ToUpperInvariant();
            FriendlyName = char.ToUpperInvariant(model[0]) + model.Substring(1);
        }

        public Model Model { get; }
        public string DisplayName { get; }
        public string FriendlyName { get; }
        public VehicleWheelType WheelType { get; set; }
        public VehicleColor TrimColor { get; set; }
        public VehicleColor DashboardColor { get; set; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public NumberPlateType NumberPlateType { get; set; }
        public string NumberPlate { get; set; } = "";
        public VehicleWindowTint WindowTint { get; set; }
        public int Livery { get; set; } = -1;
        public int LiveryCount { get; set; }
        public Color NeonLightsColor { get; set; }
        public Color TireSmokeColor { get; set; }

        public bool IsNeonLightsOn(VehicleNeonLight light) { return neons.Contains(light); }

        public void SetNeonLightsOn(VehicleNeonLight light, bool on) { Switch(neons, light, on); }

        internal static void Switch<T>(HashSet<T> set, T item, bool on)
        {
            if (on) set.Add(item); else set.Remove(item);
        }

        /// <summary>Like the game, a mod is only fitted once a mod kit is set.</summary>
        public void SetMod(VehicleMod modType, int modIndex, bool variations)
        {
            if (ModKit >= 0) Mods[(int)modType] = modIndex;
        }
    }

    public class Blip
    {
        internal Blip(Vector3 position) { Position = position; }

        public Vector3 Position { get; }

        public void Remove() { World.Blips.Remove(this); }
    }

    public static class World
    {
        /// <summary>The blips on the map.</summary>
        public static readonly List<Blip> Blips = new List<Blip>();
        /// <summary>The markers drawn in the current frame.</summary>
        public static readonly List<string> Markers = new List<string>();
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<KeyValuePair<Vector3, string>> Streets = new List<KeyValuePair<Vector3, string>>();

        /// <summary>The name of the nearest street placed in the world, or "" when there is none.</summary>
        public static string GetStreetName(Vector3 position)
        {
            string name = "";
            float nearest = float.MaxValue;
            foreach (var street in Streets)
            {
                float dx = street.Key.X - position.X, dy = street.Key.Y - position.Y, dz = street.Key.Z - position.Z;
                float distance = dx * dx + dy * dy + dz * dz;
                if (distance < nearest)
                {
                    nearest = distance;
                    name = street.Value;
                }
            }
            return name;
        }

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip(position);
            Blips.Add(blip);
            return blip;
        }

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color)
        {
            // Records one text line instead of drawing anything; direction, rotation and scale are
            // ignored.
            Markers.Add(type + " " + color.Name + " at " + pos);
        }
    }

    public static class UI
    {
        public static readonly List<string> Notifications = new List<string>();
        /// <summary>The text drawn in the current frame.</summary>
        public static readonly List<string> Screen = new List<string>();

        /// <summary>
        /// Only appends to a list that the runner prints, instead of posting to the game's feed.
        /// </summary>
        public static void Notify(string message) { Notifications.Add(message); }
    }

    /// <summary>Only has to exist: nothing calls the script's LoadSettings.</summary>
    public class ScriptSettings
    {
        public static ScriptSettings Load(string filename) { return new ScriptSettings(); }
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        BEGIN_TEXT_COMMAND_THEFEED_POST, ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP, END_TEXT_COMMAND_DISPLAY_HELP,
        GET_RANDOM_INT_IN_RANGE, SET_VEHICLE_MOD_KIT, GET_VEHICLE_MOD, IS_VEHICLE_EXTRA_TURNED_ON, SET_VEHICLE_EXTRA,
        IS_TOGGLE_MOD_ON, TOGGLE_VEHICLE_MOD, SET_VEHICLE_EXTRA_COLOUR_5, SET_VEHICLE_EXTRA_COLOUR_6,
        SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX
    }

    /// <summary>The natives the script calls, acting on the stand-in world. The text-feed and help
    /// natives, used only by helpers nothing calls, do nothing.</summary>
    public static class Function
    {
        static readonly Random random = new Random();

        public static void Call(Hash hash, params object[] arguments) { Call<object>(hash, arguments); }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            var veh = arguments.Length > 0 ? arguments[0] as Vehicle : null;
            int index = arguments.Length > 1 && arguments[1] is int ? (int)arguments[1] : 0;
            object result = null;
            switch (hash)
            {
                case Hash.GET_RANDOM_INT_IN_RANGE: result = random.Next((int)arguments[0], (int)arguments[1]); break;
                case Hash.SET_VEHICLE_MOD_KIT: veh.ModKit = index; break;
                case Hash.GET_VEHICLE_MOD: result = veh.Mods.ContainsKey(index) ? veh.Mods[index] : -1; break;
                case Hash.IS_VEHICLE_EXTRA_TURNED_ON: result = veh.Extras.Contains(index); break;
                case Hash.SET_VEHICLE_EXTRA: Vehicle.Switch(veh.Extras, index, !(bool)arguments[2]); break; // the third argument disables the extra
                case Hash.IS_TOGGLE_MOD_ON: result = veh.Toggles.Contains(index); break;
                case Hash.TOGGLE_VEHICLE_MOD: Vehicle.Switch(veh.Toggles, index, (bool)arguments[2]); break;
                case Hash.SET_VEHICLE_EXTRA_COLOUR_5: veh.TrimColor = (VehicleColor)index; break;
                case Hash.SET_VEHICLE_EXTRA_COLOUR_6: veh.DashboardColor = (VehicleColor)index; break;
                case Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX: veh.NumberPlateType = (NumberPlateType)index; break;
            }
            return result == null ? default(T) : (T)result;
        }
    }
}
