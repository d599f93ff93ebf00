/*
 * xUnit tests that load the plug-in through Host, each in a fresh temporary working directory with
 * console output captured. They check config handling, weather registration, spawning of the spawn
 * syncer, meteor landing and clean-up, the gate on the game's own shower, fallback on invalid
 * values, logging levels and scale list validation. Each test writes the config file before
 * loading, so its values are read when entries are bound. Most assertions search the captured
 * console text, which stub printing and logging fill.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MeteorsWeather;
using MeteorsWeather.Weather;
using UnityEngine;
using WeatherRegistry;
using Xunit;

// The plug-in's statics and Harmony patches are process-wide
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeteorsWeather.Tests;

public class PluginTests
{
    private const string ConfigPath = "BepInEx/config/net.prinera.MeteorsWeather.cfg";
    /// <summary>
    /// Installed as Console output in the constructor, so every line printed by the stubs and log
    /// sources lands here.
    /// </summary>
    private readonly StringWriter _output = new();

    public PluginTests()
    {
        // Each test starts in its own empty folder, so the relative config path holds no file from
        // another test.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        // The registry list is static; without clearing it, MeteorShower's Single would see one
        // weather per earlier test.
        WeatherManager.RegisteredWeathers.Clear();
        Console.SetOut(_output);
    }

    private static PlayerController Load(string config = "", bool asHost = true)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, config);
        return Host.Load(asHost);
    }

    private static WeatherRegistry.Weather MeteorShower => WeatherManager.RegisteredWeathers.Single(weather => weather.Name == "Meteor Shower");

    [Fact]
    public void ConfigFileKeepsEditedValuesAndDropsUnboundKeys()
    {
        Load();
        // Expects nine bound entries written as "key = value" lines on first load.
        Assert.Equal(9, File.ReadAllLines(ConfigPath).Count(line => Regex.IsMatch(line, @"^\w+ = ")));

        // Edits a bound value and appends a key that nothing binds, then a second Plugin rereads
        // the file.
        File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("LandingDuration = 1", "LandingDuration = 2.5") + "OldKey = 4\n");
        new GameObject().AddComponent<Plugin>();

        Assert.Equal(2.5f, Plugin.MeteorWeathersConfig.LandDuration.Value);
        Assert.Contains("LandingDuration = 2.5", File.ReadAllText(ConfigPath));
        Assert.DoesNotContain("OldKey", File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void WeatherIsRegisteredWithItsWorld()
    {
        Load();
        Assert.NotNull(MeteorShower.Effect.WorldObject.GetComponent<MeteorWeatherMeteorsWorld>());
        Assert.False(MeteorShower.Effect.WorldObject.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SpawnSyncerIsSpawnedOnTheHostOnly(bool asHost)
    {
        Load(asHost: asHost);
        Assert.Equal(asHost, _output.ToString().Contains("MeteorSpawnSyncer is spawned"));
    }

    [Fact]
    public void MeteorsLandInsideTheWindowAndAreRemovedWhenLandedOrWhenTheWeatherEnds()
    {
        // Landing window 10:00AM to 2:00PM, with a spawn roll about every 2 seconds.
        var player = Load("[Weather]\nStartingTimeForLanding = 10:00AM\nEndingTimeForLanding = 2:00PM\nMeteorSpawnIntervalAverage = 2\n");
        MeteorShower.Effect.EffectEnabled = true;
        Host.PlayDay(3600);

        var landings = Regex.Matches(_output.ToString(), @"\[(.*)\] Explosion at").Select(match => DateTime.Parse(match.Groups[1].Value).TimeOfDay).ToList();
        Assert.NotEmpty(landings);
        // The upper bound, 14.2 hours (2:12PM), sits a little past the configured end.
        Assert.All(landings, time => Assert.InRange(time, TimeSpan.FromHours(10), TimeSpan.FromHours(14.2)));
        // Expects one tree clearing for each explosion.
        Assert.Equal(landings.Count, Regex.Matches(_output.ToString(), "Trees within").Count);
        Assert.Contains("The camera shakes", _output.ToString());
        Assert.NotEqual(0, player.externalForceAutoFade.x);
        // No meteor audio may be left under the props container once the meteors are gone.
        Assert.Empty(RoundManager.Instance.mapPropsContainer.GetComponentsInChildren<AudioSource>());

        // The weather turns off partway through, so the world's OnDisable must clear meteors still
        // in flight.
        Host.PlayDay(3600, frame => MeteorShower.Effect.EffectEnabled = frame < 1200);
        Assert.Empty(RoundManager.Instance.mapPropsContainer.GetComponentsInChildren<AudioSource>());
    }

    [Theory]
    [InlineData("Enabled", true, true)]
    [InlineData("EnabledOutsideMeteorShowerWeather", false, true)]
    [InlineData("EnabledOutsideMeteorShowerWeather", true, false)]
    [InlineData("Disabled", false, false)]
    public void GameMeteorShowerStartsAsTheConfigSays(string status, bool duringWeather, bool expected)
    {
        Load($"[General]\nIsMeteorShowerEventEnabled = {status}\n");
        MeteorShower.Effect.EffectEnabled = duringWeather;
        TimeOfDay.Instance.meteorShowers.StartMeteorShower();
        Assert.Equal(expected, TimeOfDay.Instance.meteorShowers.meteorShowerStarted);
    }

    [Theory]
    [InlineData("StartingTimeForLanding", "13:00PM", "8:30AM")]
    [InlineData("EndingTimeForLanding", "9:3PM", "9:30PM")]
    [InlineData("MeteorScales", "8:9:100", "8:2:100;16:4:50;16:8:20")]
    public void InvalidValuesFallBackToTheirDefault(string key, string value, string defaultValue)
    {
        Load($"[Weather]\n{key} = {value}\n");
        MeteorShower.Effect.EffectEnabled = true;
        // Matches the "[Level: Source]" prefix that the logging stub writes.
        Assert.Contains($"[Warning: {Plugin.Name}] {key} is not a valid", _output.ToString());
        Assert.Contains($"the default {defaultValue}", _output.ToString());
    }

    [Theory]
    [InlineData("WarnError", false, false)]
    [InlineData("Info", true, false)]
    [InlineData("Debug", true, true)]
    public void LogLinesHonourLoggingLevel(string level, bool showsInfo, bool showsDebug)
    {
        // With the window opening at 6:00AM, the first frame's roll already falls inside it, so
        // one frame is enough for a spawn to be sent.
        Load($"[General]\nLoggingLevel = {level}\n[Weather]\nStartingTimeForLanding = 6:00AM\n");
        MeteorShower.Effect.EffectEnabled = true;
        Host.PlayDay(1);
        Assert.Equal(showsInfo, _output.ToString().Contains("Weather Meteor Shower is registered"));
        Assert.Equal(showsDebug, _output.ToString().Contains("Sending a meteor"));
    }

    /// <summary>
    /// The cases expect three numbers per entry, with entries separated by semicolons. They reject
    /// a zero second or third number and a second number equal to the first.
    /// </summary>
    [Theory]
    [InlineData("8:2:100;16:4:50", true)]
    [InlineData("8:2", false)]
    [InlineData("8:2:x", false)]
    [InlineData("8:0:100", false)]
    [InlineData("8:8:100", false)]
    [InlineData("8:2:0", false)]
    public void ScalesListRules(string scales, bool isValid)
    {
        Assert.Equal(isValid, MeteorScalesUtils.IsValidList(scales));
    }
}
