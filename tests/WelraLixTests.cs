using System.Collections.Generic;
using System.IO;
using WelraLix;
using Xunit;

public class WelraLixTests
{
    [Fact]
    public void GetValueReadsCurrentLanguageThenFallsBack()
    {
        Directory.CreateDirectory("Languages");
        LocalizationProvider.WriteResX(Path.Combine("Languages", "Test.resx"), new Dictionary<string, string> { ["Hello"] = "Hello!", ["OnlyEn"] = "English" });
        LocalizationProvider.WriteResX(Path.Combine("Languages", "Test.fr.resx"), new Dictionary<string, string> { ["Hello"] = "Bonjour !", ["OnlyEn"] = "" });

        Assert.Equal("Hello!", SLoc.GetValue("Hello", "default"));
        Assert.Equal("default", SLoc.GetValue("Missing", "default"));
        Assert.Equal("Missing", SLoc.GetValue("Missing"));
        // "GameConnected" is in neither Test file, so it comes from other resources.
        Assert.Equal("Game connected", SLoc.GetValue("GameConnected"));

        LocalizationProvider.Instance.SetLanguage("fr");
        Assert.Equal("Bonjour !", SLoc.GetValue("Hello", "default"));
        // An empty French value falls back to the neutral "English".
        Assert.Equal("English", SLoc.GetValue("OnlyEn", "default"));
        // The language is set back so later tests read English.
        LocalizationProvider.Instance.SetLanguage("en");
    }
}
