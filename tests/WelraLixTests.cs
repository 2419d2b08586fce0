/*
 * Tests localization lookup against resx files written to a Languages folder. SLoc.GetValue uses
 * the current language, falls back to the base file, and then to the default argument or the key
 * itself. DLoc receives a typed default built the way XAML builds one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using WelraLix;
using Xunit;

public class WelraLixTests
{
    [Fact]
    public void GetValueReadsCurrentLanguageThenFallsBack()
    {
        Directory.CreateDirectory("Languages");
        // The French file gives OnlyEn an empty value, and the English text is expected instead.
        LocalizationProvider.WriteResX(Path.Combine("Languages", "Test.resx"), new Dictionary<string, string> { ["Hello"] = "Hello!", ["OnlyEn"] = "English" });
        LocalizationProvider.WriteResX(Path.Combine("Languages", "Test.fr.resx"), new Dictionary<string, string> { ["Hello"] = "Bonjour !", ["OnlyEn"] = "" });

        Assert.Equal("Hello!", SLoc.GetValue("Hello", "default"));
        Assert.Equal("default", SLoc.GetValue("Missing", "default"));
        // Without a default, a missing key returns the key itself.
        Assert.Equal("Missing", SLoc.GetValue("Missing"));
        // GameConnected is not in either Test file but still resolves.
        Assert.Equal("Game connected", SLoc.GetValue("GameConnected"));
        // {DLoc Missing, 1.5}: XAML converts the default to the constructor's parameter type.
        var constructor = typeof(DLoc).GetConstructors().Single(c => c.GetParameters().Length == 2);
        var defaultValue = TypeDescriptor.GetConverter(constructor.GetParameters()[1].ParameterType).ConvertFromInvariantString("1.5");
        Assert.Equal(1.5, ((DLoc)constructor.Invoke(new[] { "Missing", defaultValue })).ProvideValue(null));

        LocalizationProvider.Instance.SetLanguage("fr");
        Assert.Equal("Bonjour !", SLoc.GetValue("Hello", "default"));
        Assert.Equal("English", SLoc.GetValue("OnlyEn", "default"));
        // Resets the language so later tests see English.
        LocalizationProvider.Instance.SetLanguage("en");
    }
}
