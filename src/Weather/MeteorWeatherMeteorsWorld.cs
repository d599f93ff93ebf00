/*
 * Runs the meteor shower while its world object is active. On enable it reads the landing window
 * and the weighted scale list from config. Each frame, only the host or server rolls a spawn
 * timer; when a meteor would land inside the window, it aims at a random outside AI node and sends
 * the meteor through MeteorSpawnSyncer. Every peer updates the meteors handed in through AddMeteor
 * and disposes the ones flagged for removal. Times are kept as the game's normalized day fraction,
 * so config hours are divided by TimeOfDay.numberOfHours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MeteorsWeather.Weather;

public class MeteorWeatherMeteorsWorld : MonoBehaviour
{
    /// <summary>
    /// Filled only through AddMeteor and pruned in Update and OnDisable.
    /// </summary>
    private readonly List<MeteorInstance> _meteors = new();
    private List<MeteorScales> _scales = new();
    private float _landStartTime;
    private float _landEndTime;
    /// <summary>
    /// Seconds until the next spawn roll; it starts at 0, so the host's first frame rolls at once.
    /// </summary>
    private float _spawnTimer;

    public void AddMeteor(MeteorInstance meteor) => _meteors.Add(meteor);

    private void OnEnable()
    {
        var config = Plugin.MeteorWeathersConfig;
        _landStartTime = ReadTime(config.LandStartTime);
        // The end is raised to the start when configured earlier, so the window never inverts; for
        // example, start 2:00PM with end 10:00AM leaves a window of just 2:00PM.
        _landEndTime = Mathf.Max(ReadTime(config.LandEndTime), _landStartTime);

        var scales = config.MeteorScales.Value;
        if (!MeteorScalesUtils.IsValidList(scales))
        {
            Plugin.Logger.LogWarning($"{config.MeteorScales.Definition.Key} is not a valid list, using the default {config.MeteorScales.DefaultValue}");
            scales = config.MeteorScales.DefaultValue;
        }

        _scales = MeteorScalesUtils.StringToList(scales);
    }

    private void Update()
    {
        // Clients skip spawning but still run the meteor updates below.
        if (NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsServer)
            UpdateSpawning();

        foreach (var meteor in _meteors)
            meteor.Update();

        // Each removed meteor is disposed in the predicate, just before it leaves the list.
        _meteors.RemoveAll(meteor =>
        {
            if (meteor.ShouldBeRemoved) meteor.Dispose();
            return meteor.ShouldBeRemoved;
        });
    }

    private void OnDisable()
    {
        // Nothing outlives the weather, and a later enable starts with an empty list.
        _meteors.ForEach(meteor => meteor.Dispose());
        _meteors.Clear();
    }

    private void UpdateSpawning()
    {
        _spawnTimer -= Time.deltaTime;
        if (_spawnTimer > 0) return;

        var config = Plugin.MeteorWeathersConfig;
        // The timer is reset before the window check, so a roll outside the window still uses up
        // an interval.
        _spawnTimer = RandomAround(config.MeteorSpawnIntervalAverage.Value, config.MeteorSpawnIntervalDeviation.Value);

        var timeOfDay = TimeOfDay.Instance;
        var spawnTime = timeOfDay.normalizedTimeOfDay;
        // With an 18-hour day, LandDuration 1 and a spawn at 0.5, landTime is 0.5 + 1/18 ≈ 0.556.
        var landTime = spawnTime + config.LandDuration.Value / timeOfDay.numberOfHours;
        var nodes = RoundManager.Instance.outsideAINodes;
        if (landTime < _landStartTime || landTime > _landEndTime || nodes.Length == 0) return;

        var landingPosition = nodes[Random.Range(0, nodes.Length)].transform.position;
        // With y fixed at 1 and x, z in -1..1, the meteor always comes from above, at most about
        // 55 degrees from vertical (the diagonal corner, √2 : 1).
        var skyDirection = new Vector3(Random.Range(-1f, 1f), 1, Random.Range(-1f, 1f));
        var scale = RandomScale();

        Plugin.LogDebug($"Sending a meteor landing at {landingPosition} with scale {scale}, spawned at {spawnTime} to land at {landTime}");
        MeteorSpawnSyncer.Instance.ReceiveMeteorRpc(landingPosition, skyDirection, config.LandSpeed.Value, scale, spawnTime, landTime);
    }

    // Picks one scale configuration at random by weight
    private float RandomScale()
    {
        var pick = Random.Range(0, _scales.Sum(scales => scales.Weight));
        // Subtracts weights until pick reaches zero or below. For example, weights 100, 50, 20
        // with pick 120 pass the first (20 left) and stop on the second (-30). If none reaches
        // zero, the last entry is used.
        var picked = _scales.FirstOrDefault(scales => (pick -= scales.Weight) <= 0) ?? _scales[^1];
        return RandomAround(picked.Average, picked.Deviation);
    }

    /// <summary>
    /// Uniform around the average; for example, 8 and 2 give a value from 6 to 10.
    /// </summary>
    private static float RandomAround(float average, float deviation) => Random.Range(average - deviation, average + deviation);

    private static float ReadTime(ConfigEntry<string> entry)
    {
        if (TryParseTime(entry.Value, out var time)) return time;

        Plugin.Logger.LogWarning($"{entry.Definition.Key} is not a valid time, using the default {entry.DefaultValue}");
        TryParseTime(entry.DefaultValue, out time);
        return time;
    }

    // Turns {H}:{MM}AM or PM into the game's normalized time of day, which starts at 6:00AM
    private static bool TryParseTime(string text, out float normalizedTime)
    {
        // "h:mmtt" needs a 12-hour hour, two minute digits and AM or PM, so "13:00PM" and "9:3PM"
        // both fail.
        var isValid = DateTime.TryParseExact(text, "h:mmtt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time);
        // Needs TimeOfDay.Instance for the day length. For example, 2:00PM is 14 hours, giving (14
        // - 6) / 18 ≈ 0.444. On a failed parse a value is still written, so callers must check the
        // returned flag.
        normalizedTime = (float)(time.TimeOfDay.TotalHours - 6) / TimeOfDay.Instance.numberOfHours;
        return isValid;
    }
}
