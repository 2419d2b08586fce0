/*
 * Covers parts of the SimHub WPF app: the Jint script engine, the single-instance handoff of a
 * command line, the log appender event, the fuzzy game filter, and the formula Interpreter in both
 * expression and JavaScript modes.
 */
using System;
using System.Threading;
using CylarixCommon.WPF.Log;
using log4net.Core;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHubWPF;
using WoteverCommon.WPF;
using Xunit;

public class SimHubWPFTests
{
    [Fact]
    public void JintEngineRunsTheMainFunctionOfAScript()
    {
        var engine = new JintEngine();
        engine.SetValue("speed", 100);
        engine.Execute("var gear = 3;");
        // The main function sees the variables set beforehand, so 100 × 2 + 3 = 203; the trailing
        // line comment checks that such a comment is accepted.
        engine.ExecuteMainFunction("return speed * 2 + gear; // trailing comment");
        var main = engine.GetValue("evalmethod");
        Assert.False(main.HasReplacement());
        Assert.Equal(203d, main.InvokeToObject(null));
    }

    [Fact]
    public void ASecondStartHandsItsCommandLineToTheFirst()
    {
        // A unique name keeps the test from meeting a running app or another test run.
        var name = "SimHubWPFTest" + Guid.NewGuid().ToString("N");
        string[] received = null;
        using (var first = new SingleInstance(name))
        {
            Assert.True(first.IsFirst);
            first.Listen(args => received = args);
            using (var second = new SingleInstance(name))
            {
                Assert.False(second.IsFirst);
                second.Forward(new[] { "SimHubWPF.exe", "-switchgame", "Race 07" });
            }

            // The test waits up to 5 s for the forwarded arguments to reach the listener.
            Assert.True(SpinWait.SpinUntil(() => received != null, 5000));
            Assert.Equal(new[] { "SimHubWPF.exe", "-switchgame", "Race 07" }, received);
        }
    }

    [Fact]
    public void LogViewerAppenderPassesOnEveryLoggedEvent()
    {
        // A private repository lets the handler ignore events that other code logs through the
        // static Logging event.
        var repository = log4net.LogManager.CreateRepository("SimHubWPFTest" + Guid.NewGuid().ToString("N"));
        log4net.Config.BasicConfigurator.Configure(repository, new LogDispatcherAppender());
        LoggingEvent received = null;
        EventHandler<LoggingEvent> handler = (s, e) => { if (e.Repository == repository) received = e; };
        LogDispatcherAppender.Logging += handler;
        try
        {
            log4net.LogManager.GetLogger(repository.Name, "test").Warn("Game disconnected");
            // The event is checked right away, so the appender is expected to raise it during the
            // Warn call.
            Assert.Equal("Game disconnected", received.RenderedMessage);
            Assert.Equal(Level.Warn, received.Level);
        }
        finally
        {
            LogDispatcherAppender.Logging -= handler;
        }
    }

    [Fact]
    public void GameFilterMatchesLettersInOrderAndPrefersWordStarts()
    {
        // "fh4" matches the start of all three words while "oro" matches only letters inside them,
        // so the first scores higher; "hf" fails because its letters are out of order.
        Assert.True(FuzzyMatcher.FuzzyMatch("Forza Horizon 4", "fh4", out var wordStarts));
        Assert.True(FuzzyMatcher.FuzzyMatch("Forza Horizon 4", "oro", out var inside));
        Assert.True(wordStarts > inside);
        Assert.False(FuzzyMatcher.FuzzyMatch("Forza Horizon 4", "hf", out _));
    }

    [Fact]
    public void FormulaTesterEvaluatesPluginProperties()
    {
        var plugins = GameSwitch.To("Race07");
        try
        {
            Assert.True(SpinWait.SpinUntil(() => plugins.GetPropertyValue("DataCorePlugin.GameRunning") != null, 5000));
            // Other tests may switch games meanwhile: the property is true or false, but never unresolved.
            Assert.Equal(true, new Interpreter().Evaluate("[DataCorePlugin.GameRunning] = true or [DataCorePlugin.GameRunning] = false"));
            // An incomplete expression is expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new Interpreter().Evaluate("[DataCorePlugin.GameRunning] *"));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }

    [Fact]
    public void JavaScriptFormulaReadsPluginProperties()
    {
        // JavaScript formulas need an engine to be set on the static Interpreter.JsEngine first.
        Interpreter.JsEngine = new JintEngine();
        GameMaps.Write("ManiaPlanet_Telemetry", GameMaps.Trackmania(213));
        var plugins = GameSwitch.To("Trackmania");
        try
        {
            Assert.True(SpinWait.SpinUntil(() => Equals(plugins.GetPropertyValue("DataCorePlugin.GameData.SpeedKmh"), 213d), 5000));
            // The 213 km/h from the Trackmania sample times 2 gives 426.
            Assert.Equal(426d, new Interpreter().Evaluate("return prop('DataCorePlugin.GameData.SpeedKmh') * 2;", true));
            Assert.Throws<ArgumentException>(() => new Interpreter().Evaluate("return prop(;", true));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }
}
