/*
 * Plugin entry point: on Awake it stores the logger, builds the config, registers the weather,
 * applies Harmony patches and runs this assembly's RuntimeInitializeOnLoadMethod methods, and it
 * offers logging helpers filtered by the configured level.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MeteorsWeather.Weather;
using UnityEngine;

namespace MeteorsWeather;

[BepInPlugin(Id, Name, Version)]
[BepInDependency("mrov.WeatherRegistry")]
[BepInDependency("MrovLib")]
public class Plugin : BaseUnityPlugin
{
    public const string Id = "net.prinera.MeteorsWeather";
    public const string Name = "Meteor Showers as a Weather";
    public const string Version = "1.0.0";

    private readonly Harmony _harmony = new Harmony(Id);

    internal new static ManualLogSource Logger { get; private set; } = null!;
    public static MeteorWeathersConfig MeteorWeathersConfig { get; private set; } = null!;

    /// <summary>
    /// Logger and MeteorWeathersConfig are set first because LogInfo and LogDebug read both, and
    /// calling them before these are set would dereference null.
    /// </summary>
    private void Awake()
    {
        Logger = base.Logger;
        MeteorWeathersConfig = new MeteorWeathersConfig(Config);

        MeteorWeatherRegistry.Register();

        MeteorWeatherPatchLoader.Load(_harmony);

        PatchNetcodeMethods();

        Logger.LogInfo($"Plugin {Name} is loaded!");
    }

    /// <summary>
    /// Writes only when LoggingLevel is Info or Debug.
    /// </summary>
    internal static void LogInfo(string message)
    {
        if (MeteorWeathersConfig.LoggingLevel.Value >= MeteorWeathersConfig.LoggingLevels.Info) Logger.LogInfo(message);
    }

    /// <summary>
    /// Writes only when LoggingLevel is Debug.
    /// </summary>
    internal static void LogDebug(string message)
    {
        if (MeteorWeathersConfig.LoggingLevel.Value >= MeteorWeathersConfig.LoggingLevels.Debug) Logger.LogDebug(message);
    }
    
    /// <summary>
    /// Scans every type in this assembly and invokes each non-public method carrying
    /// RuntimeInitializeOnLoadMethodAttribute, passing no target and no arguments.
    /// </summary>
    private void PatchNetcodeMethods()
    {
        var types = Assembly.GetExecutingAssembly().GetTypes();
        foreach (var type in types)
        {
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (var method in methods)
            {
                var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                if (attributes.Length > 0) method.Invoke(null, null);
            }
        }
    }
}
