// Stand-in for WeatherRegistry, the mod that holds the game's weathers and turns their effects on and off.
using System.Collections.Generic;
using UnityEngine;

namespace WeatherRegistry;

public class ImprovedWeatherEffect
{
    private bool _effectEnabled;

    public ImprovedWeatherEffect(GameObject? effectObject, GameObject worldObject)
    {
        EffectObject = effectObject;
        WorldObject = worldObject;
    }

    public GameObject? EffectObject { get; }
    public GameObject WorldObject { get; }

    public bool EffectEnabled
    {
        get => _effectEnabled;
        set
        {
            _effectEnabled = value;
            EffectObject?.SetActive(value);
            WorldObject.SetActive(value);
        }
    }
}

public class Weather
{
    public Weather(string name, ImprovedWeatherEffect effect)
    {
        Name = name;
        Effect = effect;
    }

    public string Name { get; }
    public ImprovedWeatherEffect Effect { get; }
}

public static class WeatherManager
{
    public static List<Weather> RegisteredWeathers { get; } = new();

    public static void RegisterWeather(Weather weather) => RegisteredWeathers.Add(weather);
}
