/*
 * Binds the mod's BepInEx settings (logging verbosity, vanilla meteor event mode, landing window,
 * landing duration, falling speed, spawn interval and the meteor scale list) and exposes each as a
 * ConfigEntry that other code reads through Plugin.MeteorWeathersConfig. All binding happens in
 * the constructor with automatic saving switched off. Afterwards, entries left in the file that
 * are no longer bound are dropped, the file is written once, and automatic saving is turned back
 * on.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace MeteorsWeather;

public class MeteorWeathersConfig
{
    public ConfigEntry<LoggingLevels> LoggingLevel { get; }
    public ConfigEntry<VanillaMeteorEventStatus> IsMeteorsEventEnabled { get; }

    public ConfigEntry<string> LandStartTime { get; }
    public ConfigEntry<string> LandEndTime { get; }

    public ConfigEntry<float> LandDuration { get; }
    public ConfigEntry<float> LandSpeed { get; }

    public ConfigEntry<float> MeteorSpawnIntervalAverage { get; }
    public ConfigEntry<float> MeteorSpawnIntervalDeviation { get; }
    public ConfigEntry<string> MeteorScales { get; }

    public MeteorWeathersConfig(ConfigFile configFile)
    {
        // Disables saving since it reads then writes a file everytime a config entry
        // is bound
        configFile.SaveOnConfigSet = false;

        // The doubled braces are escapes in the interpolated string, so the text holds a literal
        // {HH} and {MM}.
        var timeFormat =
            $@"Valid formats are {{HH}}:{{MM}}AM or {{HH}}:{{MM}}PM e.g. 10:45AM, 6:00PM";
        var fallingMeteorsDescription =
            @"""Landing"" refers to meteors landing before getting close to the surface. " +
            @"""Falling"" refers to meteors falling after getting close to the surface.";

        LoggingLevel = configFile.Bind(
            "General",
            nameof(LoggingLevel),
            LoggingLevels.Info,
            "Controls the verbosity of logs."
        );
        
        IsMeteorsEventEnabled = configFile.Bind(
            "General",
            "IsMeteorShowerEventEnabled",
            VanillaMeteorEventStatus.Disabled,
            @"Controls whether the vanilla meteor event is enabled or not.
            Mods that force the meteor event to happen are unaffected.");

        LandStartTime = configFile.Bind("Weather", "StartingTimeForLanding", "8:30AM",
            $@"The time at which meteor landings will start.
            {timeFormat}
            Values earlier than 8:00AM are allowed, and meteors will land as the day begins.
            {fallingMeteorsDescription}"
        );
        
        // This description reads LandStartTime.Definition.Key, so LandStartTime must be bound
        // before this entry.
        LandEndTime = configFile.Bind("Weather", "EndingTimeForLanding", "9:30PM",
            $@"The total time a meteor will take to land.
            {timeFormat}
            The value will be set to the value of {LandStartTime.Definition.Key} if it is lower than it.
            Values earlier than 8:00AM may not work as expected, and continue landing for several minutes after the ending time.
            {fallingMeteorsDescription}");

        LandDuration = configFile.Bind("Weather", "LandingDuration", 1.0f,
            $@"The total time a meteor will take to land, in hours.
            {fallingMeteorsDescription}");

        LandSpeed = configFile.Bind("Weather", "FallingSpeed", 0.6f,
            $@"The speed at which meteors will fall.
            {fallingMeteorsDescription}");

        MeteorSpawnIntervalAverage = configFile.Bind("Weather", nameof(MeteorSpawnIntervalAverage), 5.0f,
            @"The average interval of time between meteors spawning, roughly in seconds.");
        MeteorSpawnIntervalDeviation = configFile.Bind("Weather", nameof(MeteorSpawnIntervalDeviation), 3.0f,
            @"The deviation of the interval of time between meteors spawning, roughly in seconds.");

        // The default holds three average:deviation:weight configurations;
        // MeteorScalesUtils.IsValidList and StringToList parse this format.
        MeteorScales = configFile.Bind("Weather", nameof(MeteorScales), "8:2:100;16:4:50;16:8:20",
            @"A list of meteor scale configurations, consisting of the average scale, scale deviation and the weight of the configuration.
            The list is semicolon-separated, and the configurations are colon-separated e.g. ""8:2:100;16:4:20""");

        // Manually clears the OrphanedEntries property inside of the ConfigFile, since it has protection inside
        // of it preventing orphaned entry clearing
        ClearOrphanedEntries(configFile);

        // Clearing has to come before this save, or the unmatched entries read from the file would
        // be written back out.
        configFile.Save();
        // From here on every change to an entry's value is saved immediately.
        configFile.SaveOnConfigSet = true;
    }

    /// <summary>
    /// Reaches the non-public OrphanedEntries property through Harmony's AccessTools and empties
    /// the dictionary in place; it holds values read from the file that matched no bound entry.
    /// </summary>
    private static void ClearOrphanedEntries(ConfigFile configFile)
    {
        var property = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
        var orphanedEntries = (Dictionary<ConfigDefinition, string>)property.GetValue(configFile);
        orphanedEntries.Clear();
    }

    /// <summary>
    /// The order matters: Plugin.LogInfo and LogDebug compare with &gt;=, so WarnError suppresses
    /// both, Info allows only info messages and Debug allows both.
    /// </summary>
    public enum LoggingLevels
    {
        WarnError,
        Info,
        Debug
    }
    
    public enum VanillaMeteorEventStatus
    {
        Enabled,
        EnabledOutsideMeteorShowerWeather,
        Disabled
    }

}
