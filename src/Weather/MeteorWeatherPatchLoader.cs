/*
 * Harmony patches that tie the weather into the game. Load applies every patch in the assembly. A
 * postfix on GameNetworkManager.Start registers the spawn syncer as a network prefab, and a
 * postfix on TimeOfDay.Awake copies the game's meteor shower assets into MeteorInstance's static
 * fields. A prefix on StartMeteorShower lets the config decide whether the game's own shower may
 * start.
 */
using HarmonyLib;
using Unity.Netcode;
using static MeteorsWeather.MeteorWeathersConfig.VanillaMeteorEventStatus;

namespace MeteorsWeather.Weather;

[HarmonyPatch]
public static class MeteorWeatherPatchLoader
{
    public static void Load(Harmony harmony)
    {
        harmony.PatchAll(typeof(MeteorWeatherPatchLoader).Assembly);
    }

    [HarmonyPatch(typeof(GameNetworkManager), "Start")]
    [HarmonyPostfix]
    private static void AddSpawnSyncerPrefab()
    {
        // Relies on MeteorWeatherRegistry.Register having run first; before that, SpawnSyncer is
        // still null.
        NetworkManager.Singleton.AddNetworkPrefab(MeteorWeatherRegistry.SpawnSyncer);
    }

    [HarmonyPatch(typeof(TimeOfDay), "Awake")]
    [HarmonyPostfix]
    private static void TakeVanillaMeteorAssets(TimeOfDay __instance)
    {
        var meteorShowers = __instance.meteorShowers;
        // These statics are overwritten on every TimeOfDay Awake, so they follow the latest one.
        MeteorInstance.VanillaMeteorPrefab = meteorShowers.meteorPrefab;
        MeteorInstance.VanillaDistantSpritePrefab = meteorShowers.distantSpritePrefab;
        MeteorInstance.VanillaMeteorLandingExplosionPrefab = meteorShowers.meteorLandingExplosion;
        MeteorInstance.VanillaInsideFactoryMeteorClip = meteorShowers.insideFactoryClip;
    }

    [HarmonyPatch(typeof(MeteorShowers), nameof(MeteorShowers.StartMeteorShower))]
    [HarmonyPrefix]
    private static bool IsVanillaMeteorShowerAllowed() => Plugin.MeteorWeathersConfig.IsMeteorsEventEnabled.Value switch
    {
        Enabled => true,
        EnabledOutsideMeteorShowerWeather => !MeteorWeatherRegistry.MeteorShowerWeather.Effect.EffectEnabled,
        _ => false
    };
}
