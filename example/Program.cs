// The start: plays BepInEx, the game, WeatherRegistry and the engine's player loop for one day of meteor shower.
using System;
using System.Linq;
using MeteorsWeather;
using Unity.Netcode;
using UnityEngine;
using WeatherRegistry;

var player = Host.Load(asHost: true);
var weather = WeatherManager.RegisteredWeathers.Last(registered => registered.Name == "Meteor Shower");
weather.Effect.EffectEnabled = true;
Host.PlayDay(3600, frame =>
{
    if (frame == 1800) TimeOfDay.Instance.meteorShowers.StartMeteorShower();
});
weather.Effect.EffectEnabled = false;

Console.WriteLine($"The player's externalForceAutoFade: {player.externalForceAutoFade}");
Console.WriteLine($"The game's own meteor shower ran: {TimeOfDay.Instance.meteorShowers.meteorShowerStarted}");

public static class Host
{
    // Loads the plug-in as BepInEx does, then wakes the game on a moon with a few outside AI nodes
    public static PlayerController Load(bool asHost)
    {
        new GameObject("BepInEx").AddComponent<Plugin>();

        var networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        if (asHost) networkManager.StartHost();
        new GameObject("GameNetworkManager", typeof(GameNetworkManager));
        new GameObject("StartOfRound", typeof(StartOfRound));
        new GameObject("RoundManager", typeof(RoundManager));
        RoundManager.Instance.outsideAINodes = new[] { new Vector3(0, 0, 0), new Vector3(150, 2, 40), new Vector3(-90, 5, 120) }
            .Select(position =>
            {
                var node = new GameObject("OutsideAINode");
                node.transform.position = position;
                return node;
            }).ToArray();
        new GameObject("TimeOfDay", typeof(MeteorShowers), typeof(TimeOfDay));
        new GameObject("HUDManager", typeof(HUDManager));

        var player = new GameObject("Player", typeof(PlayerController), typeof(AudioListener)).GetComponent<PlayerController>();
        player.transform.position = new Vector3(12, 0, 5);
        GameNetworkManager.Instance.localPlayerController = player;
        StartOfRound.Instance.audioListener = player.GetComponent<AudioListener>();
        return player;
    }

    // The engine's player loop: the day goes by in frames of a tenth of a second
    public static void PlayDay(int frames, Action<int>? beforeFrame = null)
    {
        Time.deltaTime = 0.1f;
        for (var frame = 0; frame <= frames; frame++)
        {
            TimeOfDay.Instance.normalizedTimeOfDay = (float)frame / frames;
            beforeFrame?.Invoke(frame);
            foreach (var weather in WeatherManager.RegisteredWeathers.Where(registered => registered.Effect.WorldObject.activeSelf))
                weather.Effect.WorldObject.SendMessage("Update");
        }
    }
}
