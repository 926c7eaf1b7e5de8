/*
 * Adds an in-game editor, opened with the numeric keypad plus and minus keys, for building street
 * races and saving rival vehicles as XML under scripts/StreetRaces. Positions picked from the race
 * menu build up in the static waypoint and blip lists, and the tick handler draws them as markers
 * every frame. Saving writes them, with the heading and meet point, to a file named after the
 * current street, then resets that state. The opponent menu appends the current vehicle's colours,
 * extras, toggles, mods and neons to Racers.xml as a Driver entry tagged with the chosen class.
 * ApplyRandomVehicleLayoutFromFile does the reverse: it picks one stored layout that matches a
 * vehicle and applies it.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using NativeUI;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using Microsoft.CSharp.RuntimeBinder;
public class StreetRacesEditor : Script
{


    /// <summary>
    /// Holds both menus, so one ProcessMenus call per tick draws them and one IsAnyMenuOpen check
    /// stops a second menu from opening over the first.
    /// </summary>
    private MenuPool _menuPool;
    /// <summary>
    /// Runs parallel to RaceWaypoints: each added checkpoint appends one position there and one
    /// blip here, and every reset clears both, so the lists stay the same length.
    /// </summary>
    public static List<Blip> RaceWaypointBlips = new List<Blip>();
    /// <summary>
    /// Static, so the checkpoints are shared by every instance of the script and survive until
    /// cleared or saved.
    /// </summary>
    public static List<Vector3> RaceWaypoints = new List<Vector3>();
    private UIMenu RaceEditorMenu;
    private UIMenuItem AddWaypoint;
    private UIMenuItem SaveCurrentHeading;
    /// <summary>
    /// Starts at the player's position when the script is constructed, so a race saved without
    /// using Set Meet Position uses that spot as the meet. Neither Clear everything nor Save to
    /// file resets it.
    /// </summary>
    Vector3 RaceTrigger = Game.Player.Character.Position;
    UIMenuItem ClearAll = new UIMenuItem("Clear everything", "Clears all the current information, so you can create a race from the start again.");
    UIMenuItem SetTriggerPos = new UIMenuItem("Set Meet Position", "Sets where the race trigger will appear in the world. In future updates, there will be some cars and people here.");

    string ScriptName = "Race Editor";
    string ScriptVer = "1.0";
    string ScriptFolder = "StreetRaces";


    /// <summary>
    /// Whole degrees taken from the player when Save current heading is chosen; 0 after a clear or
    /// a save.
    /// </summary>
    public static float Heading = 0;

    private UIMenuItem SaveFile;

    /// <summary>
    /// Subscribes the tick and key handlers, then builds the race menu and the opponent menu in the
    /// same pool before wiring the menu events.
    /// </summary>
    public StreetRacesEditor()
    {
        Tick += OnTick;
        KeyDown += OnKeyDown;
        KeyUp += OnKeyUp;

        _menuPool = new MenuPool();
        RaceEditorMenu = new UIMenu("Race Creator", "Create races with this.");
        _menuPool.Add(RaceEditorMenu);


        AddWaypoint = new UIMenuItem("Create Race here", "Use this tool to define the race checkpoints. The first one will serve as starting point for all the cars.");
        RaceEditorMenu.AddItem(AddWaypoint);
        SaveCurrentHeading = new UIMenuItem("Save current heading", "Saves your current heading. Used to define the direction of the starting line.");
        RaceEditorMenu.AddItem(SaveCurrentHeading);
        RaceEditorMenu.AddItem(SetTriggerPos);
        SaveFile = new UIMenuItem("Save to file", "");
        RaceEditorMenu.AddItem(SaveFile);
        RaceEditorMenu.AddItem(ClearAll);

        CarEditorMenu = new UIMenu("Opponent Creator", "Save car. Get it as a rival in the next race.");
        _menuPool.Add(CarEditorMenu);
        SaveCar = new UIMenuItem("Save Vehicle", "Saves your current vehicle as a new opponent.");
        CarEditorMenu.AddItem(SaveCar);

        // ClassList is a static field, so it is filled before this constructor runs. Index 0 makes
        // Tuner the default class.
        CarClass = new UIMenuListItem("Class", ClassList, 0, "Sets the class at which the opponent will appear. Try to keep it balanced.");
        CarEditorMenu.AddItem(CarClass);

        // Runs after both menus and all their items exist, so RefreshIndex and every handler reach
        // each menu in the pool.
        foreach (var m in _menuPool.ToList())
        {
            m.RefreshIndex();
            m.OnItemSelect += OnItemSelect;
            m.OnListChange += OnListChange;
            m.OnCheckboxChange += OnCheckboxChange;
            m.OnIndexChange += OnItemChange;
            m.OnMenuClose += OnMenuClose;
        }

    }

    /// <summary>
    /// The checks are separate ifs, not else-ifs, and at most one matches because each compares
    /// against a different item instance.
    /// </summary>
    public void OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        //Button hit
        if (selectedItem == SetTriggerPos)
        {
            // Only records the position. It goes into the file when Save to file is chosen.
            RaceTrigger = Game.Player.Character.Position;
            UI.Notify("~b~Meet placed at ~w~" + World.GetStreetName(Game.Player.Character.Position) + ".");
        }
        if (selectedItem == ClearAll)
        {
            // Each blip is removed from the map before the lists are emptied. Clearing the list
            // alone would leave the markers on the map with no reference left to remove them.
            foreach (var blip in RaceWaypointBlips)
                blip.Remove();
            Heading = 0;
            RaceWaypointBlips.Clear();
            RaceWaypoints.Clear();
            // Restores the label that the tick handler changes to Add Checkpoint once a waypoint
            // exists. The tick leaves it alone while the list is empty.
            AddWaypoint.Text = "Create Race here";
            UI.Notify("~b~Information cleared.");
        }



        if (selectedItem == SaveFile)
        {

            // The street under the player at the moment of saving is used as both the race name
            // and the file name, so saving twice on the same street replaces the earlier race.
            SaveRaceToFile(World.GetStreetName(Game.Player.Character.Position), World.GetStreetName(Game.Player.Character.Position));
            UI.Notify("Saved to " + World.GetStreetName(Game.Player.Character.Position) + ".xml");
            // After writing, the same reset as Clear everything runs, except that the notification
            // differs. The meet position is kept.
            foreach (var blip in RaceWaypointBlips)
                blip.Remove();
            RaceWaypointBlips.Clear();
            RaceWaypoints.Clear();
            Heading = 0;
            AddWaypoint.Text = "Create Race here";
        }

        if (selectedItem == AddWaypoint)
        {
            // The position is stored at full precision here. SaveRaceToFile rounds it to whole
            // units only when writing.
            RaceWaypoints.Add(Game.Player.Character.Position);
            UI.Notify("~b~Checkpoint added.");
            var blip = World.CreateBlip(Game.Player.Character.Position);
            RaceWaypointBlips.Add(blip);
        }

        if (selectedItem == SaveCurrentHeading)
        {
            // The cast truncates toward zero, so a heading of 123.7 is stored as 123. The
            // Math.Round applied in SaveRaceToFile then has nothing left to round.
            Heading = (int)Game.Player.Character.Heading;
            UI.Notify("Heading Saved");
        }
        if (selectedItem == SaveCar)
        {
              // Checks for null before Exists is called, so being on foot shows the error instead
              // of throwing.
              if (CanWeUse(Game.Player.Character.CurrentVehicle))
{


// Writes under scripts/StreetRaces/Racers. File.WriteAllText does not create folders, so the
// Racers folder must already exist when Racers.xml is missing.
SaveDriverToFile(Game.Player.Character.CurrentVehicle, ScriptFolder + "/Racers/Racers.xml");
_menuPool.CloseAllMenus();
UI.Notify("~g~Vehicle saved successfully.");
}
else
UI.Notify("~r~You're not inside a car.");
        }

    }


    /// <summary>
    /// Subscribed for every menu in the constructor; does nothing. The class list is read straight
    /// from CarClass.Index when a vehicle is saved.
    /// </summary>
    public void OnListChange(UIMenu sender, UIMenuListItem list, int index)
    {
        //Slider Change
    }


    /// <summary>
    /// No checkbox items are added to either menu; this handler only satisfies the subscription.
    /// </summary>
    public void OnCheckboxChange(UIMenu sender, UIMenuCheckboxItem checkbox, bool Checked)
    {
        //Checkbox change
    }


    /// <summary>
    /// Subscribed in the constructor; does nothing.
    /// </summary>
    public void OnItemChange(UIMenu sender, int index)
    {
        //Item change
    }


    /// <summary>
    /// Subscribed in the constructor; does nothing.
    /// </summary>
    public void OnMenuClose(UIMenu sender)
    {
        //Menu close

    }


    /// <summary>
    /// Runs every game frame. Menus and markers must be redrawn on each frame to stay visible.
    /// </summary>
    void OnTick(object sender, EventArgs e)
    {

        // Draws the open menu and handles its input. Without this call the menus never appear.
        _menuPool.ProcessMenus();

        // Places a yellow cone three units above each checkpoint, so it floats over the spot where
        // the player stood.
        foreach (var pos in RaceWaypoints)
            World.DrawMarker(MarkerType.UpsideDownCone, pos + new Vector3(0, 0, 3), new Vector3(), new Vector3(), new Vector3(1, 1, 1), Color.Yellow);

        // Once at least one checkpoint exists, the first menu item becomes Add Checkpoint. The
        // inequality check avoids reassigning the text every frame.
        if (RaceWaypoints.Count > 0 && AddWaypoint.Text != "Add Checkpoint") AddWaypoint.Text = "Add Checkpoint";

    }

    void OnKeyDown(object sender, KeyEventArgs e)
    {

    }
    /// <summary>
    /// Numpad plus opens the race menu and numpad minus opens the opponent menu, each only when no
    /// menu in the pool is already open.
    /// </summary>
    void OnKeyUp(object sender, KeyEventArgs e)
    {

        if (e.KeyCode == Keys.Add)
        {
            if (!_menuPool.IsAnyMenuOpen())
                RaceEditorMenu.Visible = true;
        }

        if (e.KeyCode == Keys.Subtract)
        {
            if (!_menuPool.IsAnyMenuOpen())
                CarEditorMenu.Visible = true;
        }

    }

    /// <summary>
    /// Builds a fresh file every time: a Data root with the Race_Name attribute, then Heading, then
    /// the Meet coordinates, then one Waypoint per checkpoint in the order they were added.
    /// </summary>
    void SaveRaceToFile(string name, string filename)
    {
        // name is used only for the attribute; filename becomes
        // scripts/StreetRaces/<filename>.xml.
        filename = ScriptFolder + "/" + filename;
        // Both branches leave the file holding just an empty Data element, so any earlier race
        // with the same name is discarded before the new content is added.
        if (!System.IO.File.Exists("scripts/" + filename + ".xml"))
        {
            System.IO.File.WriteAllText("scripts/" + filename + ".xml", "<Data></Data>");
        }
        else
        {
            System.IO.File.Delete("scripts/" + filename + ".xml");
            System.IO.File.WriteAllText("scripts/" + filename + ".xml", "<Data></Data>");
        }
        XmlDocument doc = new XmlDocument();
        doc.Load("scripts/" + filename + ".xml");
        // The double slash finds Data anywhere in the document. Here it is the root written just
        // above.
        XmlNode root = doc.SelectSingleNode("//Data");
        XmlAttribute att = doc.CreateAttribute("Race_Name");
        att.Value = name;
        root.Attributes.Append(att);

        XmlNode headingN = doc.CreateNode(XmlNodeType.Element, "Heading", null);
        // Math.Round rounds halves to even, so 92.5 becomes "92" and 93.5 becomes "94".
        headingN.InnerText = Math.Round(Heading).ToString();
        root.AppendChild(headingN);

        XmlNode trig = doc.CreateNode(XmlNodeType.Element, "Meet", null);
        XmlNode tX = doc.CreateNode(XmlNodeType.Element, "X", null);
        XmlNode tY = doc.CreateNode(XmlNodeType.Element, "Y", null);
        XmlNode tZ = doc.CreateNode(XmlNodeType.Element, "Z", null);
        // Coordinates are rounded to whole units, so 104.6 is written as "105" and -12.4 as "-12".
        tX.InnerText = Math.Round(RaceTrigger.X).ToString();
        tY.InnerText = Math.Round(RaceTrigger.Y).ToString();
        tZ.InnerText = Math.Round(RaceTrigger.Z).ToString();
        trig.AppendChild(tX);
        trig.AppendChild(tY);
        trig.AppendChild(tZ);
        root.AppendChild(trig);

        // With no checkpoints the file still gets the Heading and Meet elements, but no Waypoint
        // elements.
        foreach (var wp in RaceWaypoints)
        {
            XmlNode elemNode = doc.CreateNode(XmlNodeType.Element, "Waypoint", null);
            XmlNode xNode = doc.CreateNode(XmlNodeType.Element, "X", null);
            XmlNode yNode = doc.CreateNode(XmlNodeType.Element, "Y", null);
            XmlNode zNode = doc.CreateNode(XmlNodeType.Element, "Z", null);
            xNode.InnerText = Math.Round(wp.X).ToString();
            yNode.InnerText = Math.Round(wp.Y).ToString();
            zNode.InnerText = Math.Round(wp.Z).ToString();
            elemNode.AppendChild(xNode);
            elemNode.AppendChild(yNode);
            elemNode.AppendChild(zNode);

            root.AppendChild(elemNode);
        }
        doc.Save("scripts/" + filename + ".xml");
    }

    /// <summary>
    /// Removes the checkpoint blips when the script is disposed, so they do not stay on the map
    /// afterward.
    /// </summary>
    protected override void Dispose(bool dispose)
    {
        foreach (var blip in RaceWaypointBlips)
            blip.Remove();
        RaceWaypointBlips.Clear();
        base.Dispose(dispose);
    }




    /// <summary>
    /// Loads the settings into a local only when the file exists. Otherwise it posts a reset
    /// notification through WarnPlayer.
    /// </summary>
    private void LoadSettings()
    {
        if (System.IO.File.Exists("scripts\\\\SCRIPTNAME.ini"))
        {
            ScriptSettings Config = ScriptSettings.Load("scripts\\SCRIPTNAME.ini");
        }
        else
            WarnPlayer(ScriptName + " " + ScriptVer, "SCRIPT RESET", "~g~Towing Service has been cleaned and reset succesfully.");
    }

    /// <summary>
    /// Posts a feed notification with the Social Club picture, the title, and the script name in
    /// blue as the subtitle. The begin, add and end calls must come in this order to build one text
    /// command.
    /// </summary>
    private void WarnPlayer(string script_name, string title, string message)
    {
        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, "CHAR_SOCIAL_CLUB", "CHAR_SOCIAL_CLUB", true, 0, title, "~b~" + script_name);

    }

    /// <summary>
    /// The null check comes first, so Exists is never called on a null reference.
    /// </summary>
    bool CanWeUse(Entity entity)
    {
        return entity != null && entity.Exists();
    }

    /// <summary>
    /// Shows help text through the begin, add and end text-command sequence. It must be called
    /// again each frame to stay on screen.
    /// </summary>
    void DisplayHelpTextThisFrame(string text)
    {
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, -1);
    }

    UIMenu CarEditorMenu;
    UIMenuItem SaveCar;
    /// <summary>
    /// The elements are dynamic, so SaveDriverToFile's assignment of one to InnerText is bound at
    /// run time. Every entry is a string.
    /// </summary>
    public static List<dynamic> ClassList = new List<dynamic> { "Tuner", "Street", "Super", "Sponsored", "Offroad" };
    UIMenuListItem CarClass;


    /// <summary>
    /// Appends one Driver element to the Racers root and saves, creating the file with an empty
    /// Racers root first if it does not exist. Earlier drivers are kept.
    /// </summary>
    public string SaveDriverToFile(Vehicle veh, string filePath)
    {
        string vehicleName = "";

        if (!System.IO.File.Exists("scripts/" + filePath))
        {
            System.IO.File.WriteAllText("scripts/" + filePath, "<Racers></Racers>");
        }

        XmlDocument doc = new XmlDocument();
        doc.Load("scripts/" + filePath);
        XmlNode root = doc.SelectSingleNode("//Racers");

        XmlNode driverNode = doc.CreateNode(XmlNodeType.Element, "Driver", null);
        XmlAttribute name = doc.CreateAttribute("Name");
        // Blocks for on-screen text entry prefilled with the vehicle's friendly name, with a
        // 40-character limit. The result is the driver's Name attribute.
        name.InnerText = Game.GetUserInput(veh.FriendlyName, 40);
        driverNode.Attributes.Append(name);

        XmlAttribute type = doc.CreateAttribute("Class");
        // Uses the item currently selected in the Class list, for example index 2 for Super.
        type.InnerText = ClassList[CarClass.Index];
        driverNode.Attributes.Append(type);

        XmlNode vehicleNode = doc.CreateNode(XmlNodeType.Element, "Vehicle", null);

        XmlElement modelNode = doc.CreateElement("Model");
        // The model hash is stored as a decimal string. ApplyRandomVehicleLayoutFromFile accepts
        // that form as well as the display and friendly names.
        modelNode.InnerText = veh.Model.Hash + "";
        XmlAttribute tag = doc.CreateAttribute("Name");
        // Falls back to the display name when the friendly name is empty.
        if (veh.FriendlyName != "")
            tag.InnerText = veh.FriendlyName;

        else
            tag.InnerText = veh.DisplayName;
        modelNode.Attributes.Append(tag);
        vehicleNode.AppendChild(modelNode);


        XmlElement wheel = doc.CreateElement("WheelType");
        // Enums are cast to int, so the file holds numbers. The apply method casts them back.
        wheel.InnerText = (int)veh.WheelType + "";
        vehicleNode.AppendChild(wheel);


        XmlElement trim = doc.CreateElement("TrimColor");
        trim.InnerText = (int)veh.TrimColor + "";
        vehicleNode.AppendChild(trim);


        XmlElement dash = doc.CreateElement("DashColor");
        dash.InnerText = (int)veh.DashboardColor + "";
        vehicleNode.AppendChild(dash);


        XmlElement primc = doc.CreateElement("PrimaryColor");
        primc.InnerText = (int)veh.PrimaryColor + "";
        vehicleNode.AppendChild(primc);


        XmlElement seconc = doc.CreateElement("SecondaryColor");
        seconc.InnerText = (int)veh.SecondaryColor + "";
        vehicleNode.AppendChild(seconc);


        XmlElement pearlc = doc.CreateElement("PearlescentColor");
        pearlc.InnerText = (int)(veh.PearlescentColor) + "";
        vehicleNode.AppendChild(pearlc);


        XmlElement rimc = doc.CreateElement("RimColor");
        rimc.InnerText = (int)veh.RimColor + "";
        vehicleNode.AppendChild(rimc);


        XmlElement license = doc.CreateElement("LicensePlate");
        license.InnerText = (int)(veh.NumberPlateType) + "";
        vehicleNode.AppendChild(license);


        XmlElement licenset = doc.CreateElement("LicensePlateText");
        licenset.InnerText = (veh.NumberPlate);
        vehicleNode.AppendChild(licenset);


        XmlElement tint = doc.CreateElement("WindowsTint");
        tint.InnerText = (int)veh.WindowTint + "";
        vehicleNode.AppendChild(tint);


        XmlElement liv = doc.CreateElement("Livery");
        liv.InnerText = (veh.Livery) + "";
        vehicleNode.AppendChild(liv);




        XmlElement comps = doc.CreateElement("Components");
        // Writes all 26 extras, indexes 0 through 25, as 1 when turned on and 0 otherwise, so
        // every index appears whatever its state.
        for (int ind = 0; ind <= 25; ind++)
        {
            XmlElement compNode = doc.CreateElement("Component");
            XmlAttribute indexC = doc.CreateAttribute("ComponentIndex");
            indexC.InnerText = ind + "";
            compNode.Attributes.Append(indexC);
            if (Function.Call<bool>(Hash.IS_VEHICLE_EXTRA_TURNED_ON, veh, ind))
            {

                compNode.InnerText = "1";
            }
            else
            {
                compNode.InnerText = "0";

            }
            comps.AppendChild(compNode);
        }
        vehicleNode.AppendChild(comps);



        XmlElement togs = doc.CreateElement("ModToggles");
        // Unlike extras, only toggle mods that are on are written, each with the text true. An
        // index with no entry means off.
        for (int ind = 0; ind <= 25; ind++)
        {
            XmlElement toggle = doc.CreateElement("Toggle");
            XmlAttribute indexT = doc.CreateAttribute("ToggleIndex");
            indexT.InnerText = ind + "";
            toggle.Attributes.Append(indexT);
            if (Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, veh, ind))
            {
                toggle.InnerText = "true";
                togs.AppendChild(toggle);

            }

        }
        vehicleNode.AppendChild(togs);


        XmlElement mods = doc.CreateElement("Mods");
        // Probes mod slots 0 through 500 and writes only those whose value is not -1. The native
        // is called a second time to get the value it writes.
        for (int ind = 0; ind <= 500; ind++)
        {
            XmlElement mod = doc.CreateElement("Mod");
            XmlAttribute indexM = doc.CreateAttribute("ModIndex");
            indexM.InnerText = ind + "";
            mod.Attributes.Append(indexM);
            if (Function.Call<int>(Hash.GET_VEHICLE_MOD, veh, ind) != (-1))
            {
                mod.InnerText = Function.Call<int>(Hash.GET_VEHICLE_MOD, veh, ind) + "";
                mods.AppendChild(mod);
            }
        }
        vehicleNode.AppendChild(mods);


        XmlElement cus = doc.CreateElement("CustomTires");
        // Always written as false. In the apply method, the presence of this element is what lets
        // the Mods entries be applied at all.
        cus.InnerText = "false";
        vehicleNode.AppendChild(cus);

        XmlElement neons = doc.CreateElement("Neons");
        XmlElement neon = doc.CreateElement("Left");
        // Concatenating a bool gives True or False. bool.Parse reads either back, ignoring case.
        neon.InnerText = veh.IsNeonLightsOn(VehicleNeonLight.Left) + "";
        neons.AppendChild(neon);
        neon = doc.CreateElement("Right");
        neon.InnerText = veh.IsNeonLightsOn(VehicleNeonLight.Right) + "";
        neons.AppendChild(neon);
        neon = doc.CreateElement("Front");
        neon.InnerText = veh.IsNeonLightsOn(VehicleNeonLight.Front) + "";
        neons.AppendChild(neon);
        neon = doc.CreateElement("Back");
        neon.InnerText = veh.IsNeonLightsOn(VehicleNeonLight.Back) + "";
        neons.AppendChild(neon);

        vehicleNode.AppendChild(neons);

        XmlElement neonColor = doc.CreateElement("NeonColor");
        XmlElement channel = doc.CreateElement("R");
        // Only red, green and blue are stored. The apply method rebuilds the colour with full
        // alpha.
        channel.InnerText = veh.NeonLightsColor.R.ToString();
        neonColor.AppendChild(channel);

        channel = doc.CreateElement("G");
        channel.InnerText = veh.NeonLightsColor.G.ToString();
        neonColor.AppendChild(channel);

        channel = doc.CreateElement("B");
        channel.InnerText = veh.NeonLightsColor.B.ToString();
        neonColor.AppendChild(channel);

        vehicleNode.AppendChild(neonColor);

        driverNode.AppendChild(vehicleNode);

        root.AppendChild(driverNode);

        doc.Save("scripts/" + filePath);

        // vehicleName is not reassigned after its declaration, so the return value is an empty
        // string.
        return vehicleName;
    }

    /// <summary>
    /// Returns an empty string after applying a layout, or a message when the file is missing or
    /// has no matching layout. filePath is used as given, with no scripts folder added.
    /// </summary>
    public static string ApplyRandomVehicleLayoutFromFile(Vehicle veh, string filePath)
    {
        XmlDocument doc = System.IO.File.Exists(filePath) ? new XmlDocument() : null;
        doc?.Load(filePath);

        if (doc == null)
            return filePath + "not found.";
        else
        {
            // Each direct child of Data is treated as a layout. Each must have a Model child, or
            // reading its InnerText throws.
            XmlNodeList carModels = doc.SelectNodes("//Data/*");
            List<XmlElement> layouts = new List<XmlElement>();
            foreach (XmlElement e in carModels)
            {
                // A layout matches when its Model text equals the vehicle's display name, its
                // friendly name, or its model hash as a decimal string.
                if (e.SelectSingleNode("Model").InnerText == veh.DisplayName || e.SelectSingleNode("Model").InnerText == veh.FriendlyName || e.SelectSingleNode("Model").InnerText == veh.Model.Hash + "")
                    layouts.Add(e);
            }

            if (layouts.Count > 0)
            {
                // RandomInt's max is inclusive, so with three matches this picks index 0, 1 or 2.
                XmlElement randomLayout = layouts[RandomInt(0, layouts.Count - 1)];

                // Selects mod kit 0 before any wheel type, colour or mod change below.
                Function.Call(Hash.SET_VEHICLE_MOD_KIT, veh, 0);

                // Each setting is applied only if its element exists, so a partial layout changes
                // just the properties it lists.
                if (randomLayout.SelectSingleNode("WheelType") != null)
                    veh.WheelType = (VehicleWheelType)int.Parse(randomLayout.SelectSingleNode("WheelType").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("TrimColor") != null)
                    Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_5, veh, int.Parse(randomLayout.SelectSingleNode("TrimColor").InnerText, System.Globalization.CultureInfo.InvariantCulture));
                if (randomLayout.SelectSingleNode("DashColor") != null)
                    Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_6, veh, int.Parse(randomLayout.SelectSingleNode("DashColor").InnerText, System.Globalization.CultureInfo.InvariantCulture));
                if (randomLayout.SelectSingleNode("PearlescentColor") != null)
                    veh.PearlescentColor = (VehicleColor)int.Parse(randomLayout.SelectSingleNode("PearlescentColor").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("SecondaryColor") != null)
                    veh.SecondaryColor = (VehicleColor)int.Parse(randomLayout.SelectSingleNode("SecondaryColor").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("PrimaryColor") != null)
                    veh.PrimaryColor = (VehicleColor)int.Parse(randomLayout.SelectSingleNode("PrimaryColor").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("RimColor") != null)
                    veh.RimColor = (VehicleColor)int.Parse(randomLayout.SelectSingleNode("RimColor").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("LicensePlate") != null) Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, veh, int.Parse(randomLayout.SelectSingleNode("LicensePlate").InnerText, System.Globalization.CultureInfo.InvariantCulture));
                if (randomLayout.SelectSingleNode("LicensePlateText") != null) veh.NumberPlate = randomLayout.SelectSingleNode("LicensePlateText").InnerText;
                if (randomLayout.SelectSingleNode("WindowsTint") != null)
                    veh.WindowTint = (VehicleWindowTint)int.Parse(randomLayout.SelectSingleNode("WindowsTint").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                if (randomLayout.SelectSingleNode("Livery") != null)
                    veh.Livery = int.Parse(randomLayout.SelectSingleNode("Livery").InnerText, System.Globalization.CultureInfo.InvariantCulture);

                if (randomLayout.SelectSingleNode("SmokeColor") != null)
                {
                    // Unlike the other values, these channels are parsed without an explicit
                    // culture. Each of R, G and B must be present under SmokeColor/Color.
                    Color color = Color.FromArgb(255, int.Parse(randomLayout.SelectSingleNode("SmokeColor/Color/R").InnerText), int.Parse(randomLayout.SelectSingleNode("SmokeColor/Color/G").InnerText), int.Parse(randomLayout.SelectSingleNode("SmokeColor/Color/B").InnerText));
                    veh.TireSmokeColor = color;
                }

                if (randomLayout.SelectSingleNode("NeonColor") != null)
                {
                    // A NeonColor element requires all four Neons children too, because each is
                    // read without a null check.
                    Color color = Color.FromArgb(255, int.Parse(randomLayout.SelectSingleNode("NeonColor/R").InnerText), int.Parse(randomLayout.SelectSingleNode("NeonColor/G").InnerText), int.Parse(randomLayout.SelectSingleNode("NeonColor/B").InnerText));
                    veh.NeonLightsColor = color;
                    veh.SetNeonLightsOn(VehicleNeonLight.Back, bool.Parse(randomLayout.SelectSingleNode("Neons/Back").InnerText));
                    veh.SetNeonLightsOn(VehicleNeonLight.Front, bool.Parse(randomLayout.SelectSingleNode("Neons/Front").InnerText));
                    veh.SetNeonLightsOn(VehicleNeonLight.Left, bool.Parse(randomLayout.SelectSingleNode("Neons/Left").InnerText));
                    veh.SetNeonLightsOn(VehicleNeonLight.Right, bool.Parse(randomLayout.SelectSingleNode("Neons/Right").InnerText));
                }

                foreach (XmlElement comp in randomLayout.SelectNodes("Components/*"))
                {
                    // Components hold 1 (on) or 0 (off); the native's third argument disables the extra.
                    Function.Call(Hash.SET_VEHICLE_EXTRA, veh, int.Parse(comp.GetAttribute("ComponentIndex")), int.Parse(comp.InnerText, System.Globalization.CultureInfo.InvariantCulture) == 0);
                }

                foreach (XmlElement tog in randomLayout.SelectNodes("ModToggles/*"))
                {
                    // ToggleIndex gives the mod slot. The text, parsed as a bool, turns it on or
                    // off.
                    Function.Call(Hash.TOGGLE_VEHICLE_MOD, veh, int.Parse(tog.GetAttribute("ToggleIndex")), bool.Parse(tog.InnerText));
                }
                // The Mods entries are applied only when CustomTires exists. Its parsed value is
                // passed as the custom-tires flag on every SetMod call.
                if (randomLayout.SelectSingleNode("CustomTires") != null)
                {
                    foreach (XmlElement mod in randomLayout.SelectNodes("Mods/*"))
                    {
                        veh.SetMod((VehicleMod)int.Parse(mod.GetAttribute("ModIndex")), int.Parse(mod.InnerText, System.Globalization.CultureInfo.InvariantCulture), bool.Parse(randomLayout.SelectSingleNode("CustomTires").InnerText));

                    }
                }
            }
            else
            {
                // With no matching layout, a vehicle that has liveries still gets a random one,
                // from 0 to LiveryCount - 1.
                if (veh.LiveryCount > 0) veh.Livery = RandomInt(0, veh.LiveryCount - 1);
                return "No layouts found for this " + veh.FriendlyName + ".";
            }
            return "";
        }
    }
    /// <summary>
    /// Takes an inclusive upper bound and passes max + 1 to the native, so RandomInt(0, 2) calls it
    /// with 0 and 3.
    /// </summary>
    public static int RandomInt(int min, int max)
    {
        max += 1;
        return Function.Call<int>(Hash.GET_RANDOM_INT_IN_RANGE, min, max);
    }
}
