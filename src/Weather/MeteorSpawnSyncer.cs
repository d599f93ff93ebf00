/*
 * Creates a networked syncer on the host when a round starts and lets a meteor's parameters be
 * broadcast to every peer. Each peer builds its own local MeteorInstance from those parameters and
 * hands it to the meteor shower weather's world object.
 */
using System.Diagnostics.CodeAnalysis;
using HarmonyLib;
using MeteorsWeather.Weather;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

[HarmonyPatch(typeof(StartOfRound), "Awake")]
[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase")]
internal static class InstantiateSpawnSyncer
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        // Only the host or server instantiates the syncer; Spawn then replicates the object to
        // clients.
        if (!NetworkManager.Singleton.IsHost && !NetworkManager.Singleton.IsServer)
        {
            return;
        }

        var syncer = UnityEngine.Object.Instantiate(MeteorWeatherRegistry.SpawnSyncer);
        // Keeps the syncer alive across scene loads.
        UnityEngine.Object.DontDestroyOnLoad(syncer);
        syncer.GetComponent<NetworkObject>().Spawn();
    }
}

namespace MeteorsWeather.Weather
{
    internal class MeteorSpawnSyncer : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake, which runs on each peer when the network object is created there.
        /// </summary>
        public static MeteorSpawnSyncer Instance { get; private set; } = null!;

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// SendTo.Everyone includes the caller, so the sender also builds its meteor here; with
        /// RequireOwnership false, a peer that does not own the object may call it too.
        /// </summary>
        [Rpc(SendTo.Everyone, RequireOwnership = false)]
        public void ReceiveMeteorRpc(
            Vector3 landingPosition, 
            Vector3 skyDirection,
            float landingSpeed,
            float scale,
            float normalizedSpawnTime,
            float normalizedLandTime)
        {
            var meteorInstance = new MeteorInstance(
                landingPosition,
                skyDirection,
                landingSpeed,
                scale,
                normalizedSpawnTime,
                normalizedLandTime
            );
            
            MeteorWeatherRegistry.MeteorShowerWeather.Effect.WorldObject.GetComponent<MeteorWeatherMeteorsWorld>().AddMeteor(meteorInstance);
        }
    }
}
