using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TemplateFiller;
using WoteverCommon;
using Xunit;

/// <summary>
/// The template filler's plain classes, driven the way MainWindow's LoadSketch, Evaluate, SaveSketch and the
/// profile and settings handlers drive them (the window itself is WPF).
/// </summary>
public class TemplateFillerTests
{
    static readonly string[] Sketch =
    {
        "#include <Arduino.h>",
        "#define LED_COUNT 8   //{\"Group\":\"LEDs\",\"Name\":\"LED_COUNT\",\"Title\":\"LEDs\",\"DefaultValue\":\"8\",\"Type\":\"int\",\"Max\":64}",
        "#define LED_PIN 6     //{\"Name\":\"LED_PIN\",\"Title\":\"Data pin\",\"DefaultValue\":\"6\",\"Type\":\"pin;Data\",\"Min\":-1,\"Max\":13}",
        "#define LED_MODE 0    //{\"Name\":\"LED_MODE\",\"Title\":\"Mode\",\"DefaultValue\":\"0\",\"Type\":\"list\",\"ListValues\":\"0,Off;1,Blink;2,Chase\"}",
        "#define GAMEPAD 0     //{\"Group\":\"Gamepad\",\"Name\":\"GAMEPAD\",\"Title\":\"Gamepad\",\"DefaultValue\":\"0\",\"Type\":\"bool\"}",
        "//#define USE_HID      //{\"Name\":\"USE_HID\",\"Type\":\"autodefine\",\"Condition\":\"GAMEPAD > 0 and LED_COUNT < 32\"}",
    };

    // LoadSketch: a line ending in a JSON comment with a Name is an entry, its value starting at the default.
    static Dictionary<string, TemplateEntry> Load(IEnumerable<string> lines)
    {
        var entries = new Dictionary<string, TemplateEntry>();
        foreach (var line in lines.Where(i => Regex.IsMatch(i, @"//({.*})")))
        {
            var t = JsonConvert.DeserializeObject<TemplateEntry>(Regex.Match(line, @"//({.*})").Groups[1].Value);
            t.Value = t.DefaultValue;
            entries.Add(t.Name, t);
        }
        return entries;
    }

    // Evaluate and Ex_EvaluateParameter: entry names are the parameters, numbers passed as doubles.
    static bool Evaluate(TemplateEntry entry, Dictionary<string, TemplateEntry> all)
    {
        var exp = new NCalc.Expression(entry.Condition);
        exp.EvaluateParameter += (name, args) =>
        {
            args.HasResult = true;
            args.Result = double.TryParse(all[name].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) ? (object)v : all[name].Value;
        };
        return Convert.ToBoolean(exp.Evaluate());
    }

    // SaveSketch: the define with the value, then the entry's JSON without it.
    static string Fill(TemplateEntry entry)
    {
        var tpl = string.Format(!string.IsNullOrWhiteSpace(entry.Template) ? entry.Template : "#define " + entry.Name + " {0}", entry.Value).TrimEnd();
        var value = entry.Value;
        entry.Value = null;
        var d = (TemplateEntry)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(entry), typeof(TemplateEntry)).JsonClone();
        entry.Value = value;
        return tpl + " //" + JsonConvert.SerializeObject(d);
    }

    [Fact]
    public void SketchEntriesAreEditedThroughTheirAdaptersAndFilledBack()
    {
        var entries = Load(Sketch);
        Assert.Equal(new[] { typeof(TemplateIntEntry), typeof(TemplateIntEntry), typeof(TemplatePickinEntry), typeof(TemplateBooleanEntry), typeof(TemplateEntry) },
            entries.Values.Select(i => i.GetType()));
        Assert.False(Evaluate(entries["USE_HID"], entries));

        var changed = new List<string>();
        entries["GAMEPAD"].PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        ((TemplateBooleanEntry)entries["GAMEPAD"]).BoolValue = true;
        ((IntAdapter)entries["LED_COUNT"].Adapter).IntValue = 16;
        var pin = (PinAdapter)entries["LED_PIN"].Adapter;
        Assert.True(pin.CanBeDisabled);
        pin.Enabled = false;
        var mode = (TemplatePickinEntry)entries["LED_MODE"];
        Assert.Equal("{ Name = Chase, Value = 2 }", mode.Choices.Last().ToString());
        ((ListAdapter)mode.Adapter).Value = "2";

        Assert.Contains("Value", changed);
        Assert.Equal("1", entries["GAMEPAD"].Value);
        Assert.True(Evaluate(entries["USE_HID"], entries));
        var filled = entries.Values.Take(4).Select(Fill).ToList();
        Assert.Equal("#define LED_COUNT 16 //{\"Group\":\"LEDs\",\"Name\":\"LED_COUNT\",\"Title\":\"LEDs\",\"DefaultValue\":\"8\",\"Type\":\"int\",\"Max\":64}", filled[0]);
        Assert.StartsWith("#define LED_PIN -1 //", filled[1]);
        Assert.StartsWith("#define LED_MODE 2 //", filled[2]);
        Assert.Equal(new[] { "8", "6", "0", "0" }, Load(filled).Values.Select(i => i.Value));
    }

    [Fact]
    public void UnknownSketchFieldsAreWrittenBack()
    {
        var entry = Load(new[] { "#define X 1 //{\"Name\":\"X\",\"DefaultValue\":\"1\",\"Type\":\"int\",\"Description\":\"Shown as a tip\",\"Unit\":\"ms\",\"Steps\":[1,5]}" })["X"];
        Assert.Equal("Shown as a tip", entry.Description);
        Assert.Equal("#define X 1 //{\"Name\":\"X\",\"DefaultValue\":\"1\",\"Type\":\"int\",\"Description\":\"Shown as a tip\",\"Unit\":\"ms\",\"Steps\":[1,5]}", Fill(entry));
    }

    [Fact]
    public void ProfilesAndSettingsAreSavedAndReloaded()
    {
        var entries = Load(Sketch);
        entries["LED_COUNT"].Value = "32";
        var preset = new PresetV2 { Content = entries.Values.Where(i => i.Type != "autodefine").ToList(), BoardId = "leonardo", SerialPort = "COM7", UseCustomName = true, CustomPid = 18219 };

        // Save profile / Load profile: a PresetV2 file, or the older bare list of entries.
        var loaded = JsonConvert.DeserializeObject<PresetV2>(JsonConvert.SerializeObject(preset, Formatting.Indented));
        Assert.Equal(new[] { "32", "6", "0", "0" }, loaded.Content.Select(i => i.Value));
        Assert.Equal(("2", "leonardo", "COM7", true, 18219d), (loaded.Version, loaded.BoardId, loaded.SerialPort, loaded.UseCustomName, loaded.CustomPid));
        Assert.IsType<TemplateBooleanEntry>(JsonConvert.DeserializeObject<List<TemplateEntry>>(JsonConvert.SerializeObject(preset.Content))[3]);

        // SaveSettings / LoadSettings, into a folder that does not exist yet.
        var path = Path.Combine(Path.GetTempPath(), "templatefiller-" + Guid.NewGuid(), "SimHub", "arduinosetupsettings.json");
        var settings = new ApplicationSettings { LastPreset = preset };
        settings.RecentUploads.Add(preset);
        settings.ToJsonFile(path, false);
        var reloaded = JsonExtensions.FromJsonFile<ApplicationSettings>(path);
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(path)), true);
        Assert.Equal("32", reloaded.RecentUploads.Single().Content[0].Value);
        Assert.Equal("leonardo", reloaded.LastPreset.BoardId);
    }
}
