// Stand-in for the game's own assembly: the members that src/ and the start call; what happens in the world is printed.
using System;
using System.Globalization;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; } = null!;
    public AudioListener audioListener = null!;

    private void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; } = null!;
    public GameObject mapPropsContainer = new("MapPropsContainer");
    public GameObject[] outsideAINodes = new GameObject[0];

    private void Awake() => Instance = this;

    /// <summary>
    /// Only prints in this stub; the game removes the trees in range.
    /// </summary>
    public void DestroyTreeAtPosition(Vector3 pos, float range) => World.Print($"Trees within {range:F1} of {pos} are destroyed");
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; } = null!;
    public float normalizedTimeOfDay;
    public int numberOfHours = 18;
    public MeteorShowers meteorShowers = null!;

    private void Awake()
    {
        Instance = this;
        meteorShowers = GetComponent<MeteorShowers>();
    }
}

// The game's own meteor shower and its assets
public class MeteorShowers : MonoBehaviour
{
    public GameObject meteorPrefab = null!, distantSpritePrefab = null!, meteorLandingExplosion = null!;
    public AudioClip insideFactoryClip = new();
    public bool meteorShowerStarted;

    private void Awake()
    {
        meteorPrefab = new GameObject("Meteor", typeof(AudioSource));
        new GameObject("FireA", typeof(ParticleSystem)).transform.parent = meteorPrefab.transform;
        new GameObject("FireB", typeof(ParticleSystem)).transform.parent = meteorPrefab.transform;
        new GameObject("Impact", typeof(AudioSource)) { tag = "Aluminum" }.transform.parent = meteorPrefab.transform;
        distantSpritePrefab = new GameObject("DistantSprite");
        meteorLandingExplosion = new GameObject("LandingExplosion", typeof(AudioSource), typeof(AudioSource));
        new GameObject("Smoke", typeof(ParticleSystem)).transform.parent = meteorLandingExplosion.transform;
    }

    public void StartMeteorShower()
    {
        meteorShowerStarted = true;
        World.Print("The game's own meteor shower starts");
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; } = null!;
    public PlayerController localPlayerController = null!;

    private void Awake() => Instance = this;

    private void Start() { }
}

public class PlayerController : NetworkBehaviour
{
    public bool isInsideFactory;
    public Vector3 externalForceAutoFade;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; } = null!;

    private void Awake() => Instance = this;

    public void ShakeCamera(ScreenShakeType shakeType) => World.Print($"The camera shakes ({shakeType}) at {GameNetworkManager.Instance.localPlayerController.transform.position}");
}

public enum ScreenShakeType
{
    Long,
    VeryStrong
}

public class Landmine : NetworkBehaviour
{
    /// <summary>
    /// Only prints in this stub and ignores the damage and force arguments; the game's method
    /// damages what is in range.
    /// </summary>
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect, float killRange, float damageRange,
        int nonLethalDamage, float physicsForce) =>
        World.Print($"Explosion at {explosionPosition}, kill range {killRange:F1}, damage range {damageRange:F1}");
}

public class WalkieTalkie : MonoBehaviour
{
    // No walkie-talkie is in this world to hear it
    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip? clip) { }
}

internal static class World
{
    // Each line starts with the in-game clock: the day starts at 6:00AM
    internal static void Print(string line)
    {
        var time = DateTime.MinValue.AddHours(6 + TimeOfDay.Instance.normalizedTimeOfDay * TimeOfDay.Instance.numberOfHours);
        Console.WriteLine($"[{time.ToString("h:mmtt", CultureInfo.InvariantCulture)}] {line}");
    }
}
