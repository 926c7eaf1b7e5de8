/*
 * Drives the street-race editor script through the stub runner with typed command lines, then
 * checks the stub screen, notifications, blips and markers, the editor's static fields and the XML
 * files it writes. xUnit builds a new instance per test, so each test resets the editor's static
 * waypoints and heading before a fresh Runner clears the world lists and creates the scripts;
 * Dispose unloads them again. In Play, a key name holds that key for one frame, goto, heading, car
 * and walk move or seat the player, and a line after a keyboard prompt is read as the typed text.
 * TunedCar fits a known set of parts, and SaveVehicle writes that car through the Opponent
 * Creator, so later assertions trace each part into the saved XML.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using GTA;
using GTA.Native;
using Xunit;

// Each test starts the runner's stand-in on the built script and plays it as a user would, in the
// folder where the build lays the shipped scripts/StreetRaces data.
public class StreetRacesEditorTests : IDisposable
{
    const string RacersFile = "scripts/StreetRaces/Racers/Racers.xml";
    readonly Runner runner;

    public StreetRacesEditorTests()
    {
        // Relative paths such as RacersFile and the race files resolve against the test binary
        // folder, where the build places the data.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // These static fields live for the whole test process, so a value left by an earlier test
        // would leak into this one without this reset.
        StreetRacesEditor.RaceWaypoints.Clear();
        StreetRacesEditor.Heading = 0;
        runner = new Runner(typeof(StreetRacesEditor).Assembly);
    }

    /// <summary>
    /// Unloading after each test takes the script's blips off the shared World.Blips list before
    /// the next runner starts.
    /// </summary>
    public void Dispose() { runner.Unload(); }

    /// <summary>
    /// The lines are joined with newlines so that Run treats each one as a command, or as the typed
    /// text when a keyboard prompt is open.
    /// </summary>
    void Play(params string[] lines) { runner.Run(new StringReader(string.Join("\n", lines))); }

    static XmlDocument Load(string path)
    {
        var doc = new XmlDocument();
        doc.Load(path);
        return doc;
    }

    static string Text(XmlNode node, string xpath)
    {
        // Joins the inner text of every match with single spaces in document order, so several
        // numeric child elements compare as one string such as "10 21 30".
        return string.Join(" ", node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText));
    }

    void TunedCar()
    {
        Play("car elegy");
        var car = Game.Player.Character.CurrentVehicle;
        car.NumberPlate = "FAST1";
        car.PrimaryColor = (VehicleColor)12;
        car.SetNeonLightsOn(VehicleNeonLight.Left, true);
        car.NeonLightsColor = Color.FromArgb(1, 2, 3);
        // The mod kit has to be set first, because the stub's SetMod ignores a mod while ModKit is
        // still -1.
        Function.Call(Hash.SET_VEHICLE_MOD_KIT, car, 0);
        car.SetMod((VehicleMod)11, 3, false);
        // A false third argument turns extra 2 on, so the saved Component 2 reads 1 in the saving
        // test.
        Function.Call(Hash.SET_VEHICLE_EXTRA, car, 2, false);
        Function.Call(Hash.TOGGLE_VEHICLE_MOD, car, 18, true);
    }

    XmlNode SaveVehicle(string typedName)
    {
        // Subtract opens the Opponent Creator, Enter picks its first item, and the third line
        // answers the name prompt; the newest Driver is the last one in the file.
        Play("Subtract", "Enter", typedName);
        return Load(RacersFile).SelectNodes("//Driver").Cast<XmlNode>().Last();
    }

    [Fact]
    public void PlusOpensTheRaceCreator()
    {
        Play("Add");
        Assert.Equal("Race Creator", UI.Screen[0]);
    }

    [Fact]
    public void MinusOpensTheOpponentCreatorOnlyWhileNoMenuIsOpen()
    {
        Play("Subtract", "Add");
        Assert.Equal("Opponent Creator", UI.Screen[0]);
        Assert.DoesNotContain("Race Creator", UI.Screen);
        Play("Back", "Add", "Subtract");
        Assert.DoesNotContain("Opponent Creator", UI.Screen);
    }

    [Fact]
    public void AddCheckpointPutsABlipAndAMarkerAtThePlayer()
    {
        Play("goto 10.4 20 30 Main Street", "Add", "Enter");
        Assert.Equal("~b~Checkpoint added.", UI.Notifications.Last());
        // The blip sits exactly at the player, while the expected marker is 3 units above it: Z 30
        // gives Z 33.
        Assert.Equal("X:10.4 Y:20 Z:30", World.Blips.Single().Position.ToString());
        Assert.Equal(new[] { "UpsideDownCone Yellow at X:10.4 Y:20 Z:33" }, World.Markers);
        Assert.Contains("> Add Checkpoint", UI.Screen);
    }

    [Fact]
    public void SaveCurrentHeadingDropsTheFraction()
    {
        // Down moves to the second item, so heading 123.9 is stored as 123 rather than rounded to
        // 124.
        Play("heading 123.9", "Add", "Down", "Enter");
        Assert.Equal(123, StreetRacesEditor.Heading);
        Assert.Equal("Heading Saved", UI.Notifications.Last());
    }

    [Fact]
    public void SetMeetPositionIsWhatTheRaceSaves()
    {
        // Set Meet Position is the third item; the later save names the file after the street at
        // the player's new spot, and the meet X of 1.6 appears as 2.
        Play("goto 1.6 2 3 Meet Road", "Add", "Down", "Down", "Enter", "goto 50 60 70 Finish Road", "Down", "Enter");
        Assert.Equal("~b~Meet placed at ~w~Meet Road.", UI.Notifications[0]);
        Assert.Equal("2 2 3", Text(Load("scripts/StreetRaces/Finish Road.xml"), "//Meet/*"));
    }

    [Fact]
    public void SaveToFileWritesTheRaceThenClearsTheEditor()
    {
        // The heading 90.5 is saved as 90, and checkpoint 10.4, 20.6, 30 appears as 10 21 30. Up
        // returns to Add Checkpoint for the second point, then three Downs reach the fourth item,
        // Save to File.
        Play("goto 10.4 20.6 30 Save Street", "heading 90.5", "Add", "Enter", "Down", "Enter",
             "goto 40 50 60 Save Street", "Up", "Enter", "Down", "Down", "Down", "Enter");
        var race = Load("scripts/StreetRaces/Save Street.xml").DocumentElement;
        Assert.Equal("Data", race.Name);
        Assert.Equal("Save Street", race.GetAttribute("Race_Name"));
        Assert.Equal("90", Text(race, "Heading"));
        Assert.Equal("10 21 30 40 50 60", Text(race, "Waypoint/*"));
        Assert.Equal("Saved to Save Street.xml", UI.Notifications.Last());
        Assert.Empty(World.Blips);
        Assert.Contains("  Create Race here", UI.Screen);

        // A second race on the same street replaces the first.
        Play("Up", "Up", "Up", "Enter", "Down", "Down", "Down", "Enter");
        race = Load("scripts/StreetRaces/Save Street.xml").DocumentElement;
        Assert.Equal("0", Text(race, "Heading"));
        Assert.Equal("40 50 60", Text(race, "Waypoint/*"));
    }

    [Fact]
    public void ClearEverythingRemovesCheckpointsBlipsAndHeading()
    {
        // After the heading save on item two, three Downs reach the fifth item, Clear Everything.
        Play("heading 45", "Add", "Enter", "Down", "Enter", "Down", "Down", "Down", "Enter");
        Assert.Empty(World.Blips);
        Assert.Empty(StreetRacesEditor.RaceWaypoints);
        Assert.Equal(0, StreetRacesEditor.Heading);
        Assert.Contains("  Create Race here", UI.Screen);
        Assert.Equal("~b~Information cleared.", UI.Notifications.Last());
    }

    [Fact]
    public void LeftAndRightChooseTheOpponentsClass()
    {
        // Down selects the Class list; two steps right reach Super, and one step back left gives
        // Street.
        Play("Subtract", "Down", "Right", "Right");
        Assert.Contains("> Class < Super >", UI.Screen);
        Play("Left");
        Assert.Contains("> Class < Street >", UI.Screen);
    }

    [Fact]
    public void SaveVehicleAppendsADriverAndKeepsTheOthers()
    {
        TunedCar();
        SaveVehicle("First");
        int before = Load(RacersFile).SelectNodes("//Driver").Count;
        // Picks the class one step right of the first, which the assertion below reads as Street,
        // then moves back to the first item so that the save selects it.
        Play("Subtract", "Down", "Right", "Up");
        var driver = SaveVehicle("Rival " + new string('x', 40));
        Assert.Equal(before + 1, Load(RacersFile).SelectNodes("/Racers/Driver").Count);
        // The typed name is 6 + 40 = 46 characters long, and the saved name keeps the first 40 of
        // them: 6 + 34.
        Assert.Equal("Rival " + new string('x', 34), driver.Attributes["Name"].Value);
        Assert.Equal("Street", driver.Attributes["Class"].Value);
        Assert.Equal("Elegy", Text(driver, "Vehicle/Model/@Name"));
        Assert.Equal("196747873 12 FAST1", Text(driver, "Vehicle/Model | Vehicle/PrimaryColor | Vehicle/LicensePlateText"));
        Assert.Equal("0 0 1", Text(driver, "Vehicle/Components/Component[@ComponentIndex<3]"));
        Assert.Equal("18 11=3", Text(driver, "Vehicle/ModToggles/*/@ToggleIndex") + " " + Text(driver, "Vehicle/Mods/*/@ModIndex") + "=" + Text(driver, "Vehicle/Mods/*"));
        Assert.Equal("True False False False 1 2 3", Text(driver, "Vehicle/Neons/* | Vehicle/NeonColor/*"));
        // The screen being empty means that no menu is drawn after the save.
        Assert.Empty(UI.Screen);
        Assert.Equal("~g~Vehicle saved successfully.", UI.Notifications.Last());

        // On foot nothing is written.
        string racers = File.ReadAllText(RacersFile);
        // With the player on foot the save is refused, and the file text must stay byte for byte
        // the same.
        Play("walk", "Subtract", "Enter");
        Assert.Equal("~r~You're not inside a car.", UI.Notifications.Last());
        Assert.Equal(racers, File.ReadAllText(RacersFile));
    }

    [Fact]
    public void ApplyRandomVehicleLayoutFromFileRestoresASavedVehicle()
    {
        TunedCar();
        // An empty answer keeps the prefilled name. A smoke colour is then added to the saved
        // layout, and an OTHER model layout placed ahead of it must be passed over.
        var layout = (XmlElement)SaveVehicle("").SelectSingleNode("Vehicle");
        string saved = layout.InnerXml;
        layout.InnerXml += "<SmokeColor><Color><R>4</R><G>5</G><B>6</B></Color></SmokeColor>";
        File.WriteAllText("layouts.xml", "<Data><Vehicle><Model>OTHER</Model></Vehicle>" + layout.OuterXml + "</Data>");

        Play("car elegy");
        var copy = Game.Player.Character.CurrentVehicle;
        // An empty string means that a layout was applied; saving the copy must then give the same
        // Vehicle XML as the original, which checks the round trip.
        Assert.Equal("", StreetRacesEditor.ApplyRandomVehicleLayoutFromFile(copy, "layouts.xml"));
        Assert.Equal(Color.FromArgb(4, 5, 6).ToArgb(), copy.TireSmokeColor.ToArgb());
        Assert.Equal(saved, SaveVehicle("").SelectSingleNode("Vehicle").InnerXml);

        // Without CustomTires the mods stay as they are.
        layout.RemoveChild(layout.SelectSingleNode("CustomTires"));
        File.WriteAllText("layouts.xml", "<Data>" + layout.OuterXml + "</Data>");
        var plain = new Vehicle("elegy");
        StreetRacesEditor.ApplyRandomVehicleLayoutFromFile(plain, "layouts.xml");
        Assert.Equal(-1, Function.Call<int>(Hash.GET_VEHICLE_MOD, plain, 11));
        Assert.Equal("FAST1", plain.NumberPlate);
    }

    [Fact]
    public void ApplyRandomVehicleLayoutFromFileWithoutALayout()
    {
        File.WriteAllText("layouts.xml", "<Data><Vehicle><Model>OTHER</Model></Vehicle></Data>");
        var car = new Vehicle("banshee") { LiveryCount = 3 };
        Assert.Equal("No layouts found for this Banshee.", StreetRacesEditor.ApplyRandomVehicleLayoutFromFile(car, "layouts.xml"));
        // Even when no layout matches, a livery is picked within 0..LiveryCount-1.
        Assert.InRange(car.Livery, 0, 2);

        var untouched = new Vehicle("banshee") { LiveryCount = 3 };
        // When the file is missing, the message is returned and the livery stays at its default of
        // -1.
        Assert.Equal("missing.xmlnot found.", StreetRacesEditor.ApplyRandomVehicleLayoutFromFile(untouched, "missing.xml"));
        Assert.Equal(-1, untouched.Livery);
    }

    [Fact]
    public void RandomIntIncludesBothEnds()
    {
        // Three hundred draws over 0..2 must hit all three values, which shows that both ends are
        // included, and equal bounds must return that bound.
        var drawn = Enumerable.Range(0, 300).Select(i => StreetRacesEditor.RandomInt(0, 2)).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { 0, 1, 2 }, drawn);
        Assert.Equal(5, StreetRacesEditor.RandomInt(5, 5));
    }

    [Fact]
    public void UnloadTakesTheBlipsOffTheMap()
    {
        // Two Enters on Add Checkpoint put two blips on the map, and Unload must remove both.
        Play("Add", "Enter", "Enter");
        Assert.Equal(2, World.Blips.Count);
        runner.Unload();
        Assert.Empty(World.Blips);
    }
}
