/*
 * Builds the meteor shower weather once. An inactive holder carrying MeteorWeatherMeteorsWorld
 * becomes the weather's world object, so toggling the effect enables or disables the meteors
 * world. A syncer object with a NetworkObject is kept as the prefab that the patch loader
 * registers.
 */
using Unity.Netcode;
using UnityEngine;
using WeatherRegistry;

namespace MeteorsWeather.Weather;

public static class MeteorWeatherRegistry
{
    public static WeatherRegistry.Weather MeteorShowerWeather { get; private set; } = null!;
    public static GameObject SpawnSyncer { get; private set; } = null!;

    public static void Register()
    {
        var worldObject = new GameObject("MeteorShowerWorld");
        // Deactivated before AddComponent, so the world's OnEnable waits until the weather turns
        // on.
        worldObject.SetActive(false);
        worldObject.AddComponent<MeteorWeatherMeteorsWorld>();
        Object.DontDestroyOnLoad(worldObject);

        MeteorShowerWeather = new WeatherRegistry.Weather("Meteor Shower", new ImprovedWeatherEffect(null, worldObject));
        WeatherManager.RegisterWeather(MeteorShowerWeather);

        SpawnSyncer = new GameObject("MeteorSpawnSyncer", typeof(NetworkObject), typeof(MeteorSpawnSyncer));
        Object.DontDestroyOnLoad(SpawnSyncer);

        Plugin.LogInfo($"Weather {MeteorShowerWeather.Name} is registered");
    }
}
