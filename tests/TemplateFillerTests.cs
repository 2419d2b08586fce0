/*
 * Checks the template filler's entry classes, adapters, profiles and settings by round-tripping
 * them through Newtonsoft.Json. Each test starts from fresh entries parsed from the Entries
 * strings, so edits made in one test never reach another. The tests cover, in turn, which class
 * each Type produces, how adapter edits become Value strings, and how a PresetV2 and
 * ApplicationSettings reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TemplateFiller;
using WoteverCommon;
using Xunit;

/// <summary>
/// The template filler's plain classes: the sketch entries (read as their editor class by Type, edited through
/// their adapters), profiles and settings. The window that joins them (LoadSketch, Evaluate, SaveSketch) is WPF
/// and is followed through the code, not copied here.
/// </summary>
public class TemplateFillerTests
{
    // The JSON comments of a sketch template's entry lines.
    static readonly string[] Entries =
    {
        "{\"Group\":\"LEDs\",\"Name\":\"LED_COUNT\",\"Title\":\"LEDs\",\"DefaultValue\":\"8\",\"Type\":\"int\",\"Max\":64}",
        "{\"Name\":\"LED_PIN\",\"Title\":\"Data pin\",\"DefaultValue\":\"6\",\"Type\":\"pin;Data\",\"Min\":-1,\"Max\":13}",
        "{\"Name\":\"LED_MODE\",\"Title\":\"Mode\",\"DefaultValue\":\"0\",\"Type\":\"list\",\"ListValues\":\"0,Off;1,Blink;2,Chase\"}",
        "{\"Group\":\"Gamepad\",\"Name\":\"GAMEPAD\",\"Title\":\"Gamepad\",\"DefaultValue\":\"0\",\"Type\":\"bool\"}",
        "{\"Name\":\"DEVICE_NAME\",\"Title\":\"Name\",\"DefaultValue\":\"Wheel\",\"Description\":\"Shown as a tip\",\"Unit\":\"ms\",\"Steps\":[1,5]}",
        "{\"Name\":\"USE_HID\",\"Type\":\"autodefine\",\"Condition\":\"GAMEPAD > 0\"}",
    };

    /// <summary>
    /// ToDictionary keys by Name and would throw on a repeated one; the tests below index Values by
    /// position, relying on it keeping the order of Entries.
    /// </summary>
    static Dictionary<string, TemplateEntry> Read() => Entries.Select(JsonConvert.DeserializeObject<TemplateEntry>).ToDictionary(i => i.Name);

    [Fact]
    public void EntriesAreReadAsTheirEditorClassAndWrittenBackWithTheirUnknownFields()
    {
        var entries = Read().Values.ToList();
        // Both int and pin Types give TemplateIntEntry, list gives TemplatePickinEntry, bool gives
        // TemplateBooleanEntry, and a missing or autodefine Type gives the base class.
        Assert.Equal(new[] { typeof(TemplateIntEntry), typeof(TemplateIntEntry), typeof(TemplatePickinEntry), typeof(TemplateBooleanEntry), typeof(TemplateEntry), typeof(TemplateEntry) },
            entries.Select(i => i.GetType()));
        Assert.Equal("Shown as a tip", entries[4].Description);
        // Each entry must serialize back to its exact source string, so fields such as Unit,
        // Steps, Condition and Max survive the round trip in their original order.
        Assert.Equal(Entries, entries.Select(i => JsonConvert.SerializeObject(i)));
    }

    [Fact]
    public void EntriesAreEditedThroughTheirAdapters()
    {
        var entries = Read();
        var changed = new List<string>();
        entries["GAMEPAD"].PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        ((TemplateBooleanEntry)entries["GAMEPAD"]).BoolValue = true;
        ((IntAdapter)entries["LED_COUNT"].Adapter).IntValue = 16;
        var pin = (PinAdapter)entries["LED_PIN"].Adapter;
        Assert.True(pin.CanBeDisabled);
        pin.Enabled = false;
        var mode = (TemplatePickinEntry)entries["LED_MODE"];
        // ListValues splits on ';' into pairs and on ',' into value then name, so the last choice
        // is Chase with value 2.
        Assert.Equal("{ Name = Chase, Value = 2 }", mode.Choices.Last().ToString());
        ((ListAdapter)mode.Adapter).Value = "2";

        Assert.Contains("Value", changed);
        // IntValue 16 gives "16", disabling the pin gives "-1", the same as its Min, the list
        // value gives "2" and BoolValue true gives "1".
        Assert.Equal(new[] { "16", "-1", "2", "1" }, entries.Values.Take(4).Select(i => i.Value));
        // The pin number still reads 6, the default, while Value holds -1.
        Assert.Equal(6, pin.PinValue);
    }

    [Fact]
    public void ProfilesAndSettingsAreSavedAndReloaded()
    {
        var entries = Read().Values.ToList();
        entries[0].Value = "32";
        entries[3].Value = "1";
        var preset = new PresetV2 { Content = entries, BoardId = "leonardo", SerialPort = "COM7", UseCustomName = true, CustomPid = 18219 };

        // Save profile / Load profile: a PresetV2 file, or the older bare list of entries.
        var loaded = JsonConvert.DeserializeObject<PresetV2>(JsonConvert.SerializeObject(preset, Formatting.Indented));
        // Only the first and fourth entries were given a Value; the two left untouched come back
        // null rather than their DefaultValue.
        Assert.Equal(new[] { "32", null, null, "1" }, loaded.Content.Take(4).Select(i => i.Value));
        // Version reads "2" though it was never set, and CustomPid compares as a double.
        Assert.Equal(("2", "leonardo", "COM7", true, 18219d), (loaded.Version, loaded.BoardId, loaded.SerialPort, loaded.UseCustomName, loaded.CustomPid));
        Assert.IsType<TemplateBooleanEntry>(JsonConvert.DeserializeObject<List<TemplateEntry>>(JsonConvert.SerializeObject(preset.Content))[3]);

        // SaveSettings / LoadSettings, into a folder that does not exist yet.
        var path = Path.Combine(Path.GetTempPath(), "templatefiller-" + Guid.NewGuid(), "SimHub", "arduinosetupsettings.json");
        var settings = new ApplicationSettings { LastPreset = preset };
        settings.RecentUploads.Add(preset);
        settings.ToJsonFile(path, false);
        var reloaded = JsonExtensions.FromJsonFile<ApplicationSettings>(path);
        // Deletes the whole GUID folder, two levels above the file, before the asserts; the
        // reloaded settings are already in memory.
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(path)), true);
        Assert.Equal("32", reloaded.RecentUploads.Single().Content[0].Value);
        Assert.Equal("leonardo", reloaded.LastPreset.BoardId);
    }
}
