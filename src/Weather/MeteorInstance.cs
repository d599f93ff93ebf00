/*
 * Simulates one meteor on the local machine. The constructor spawns the meteor and a distant
 * sprite from the vanilla prefabs, and the owner calls Update each frame. While the time-of-day
 * progress is below 1, the meteor slides down a ray above the landing point; after that, a landing
 * phase paced by LandingSpeed carries it to the ground. On touchdown a coroutine spawns the
 * explosion, damages the area, shakes and pushes the local player, and finally sets
 * ShouldBeRemoved. Dispose destroys the created objects once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MeteorsWeather.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace MeteorsWeather.Weather;

public class MeteorInstance : IDisposable
{
    public static float StartingHeightInSky => 2700.0f;
    
    public Vector3 LandingPosition { get; set; }
    public Vector3 SkyDirection { get; set; }
    public float LandingSpeed { get; set; }
    /// <summary>
    /// Points on this ray are distances from the landing spot along SkyDirection, so GetPoint(800)
    /// is 800 units out from where the meteor will hit.
    /// </summary>
    public Ray SkyRay => new Ray(LandingPosition, SkyDirection);

    public float Scale { get; set; }
    
    public float NormalizedTimeToLandAt { get; set; }
    public float NormalizedTimeOfSpawning { get; set; }

    /// <summary>
    /// These must be assigned before any MeteorInstance is constructed or lands, since the
    /// constructor and Land instantiate from them.
    /// </summary>
    public static GameObject? VanillaMeteorPrefab { get; set; } = null;
    public static GameObject? VanillaDistantSpritePrefab { get; set; } = null;
    public static GameObject? VanillaMeteorLandingExplosionPrefab { get; set; } = null;
    public static AudioClip? VanillaInsideFactoryMeteorClip { get; set; } = null;

    public GameObject MeteorPrefab { get; private set; }
    public GameObject DistantSpritePrefab { get; private set; }
    public GameObject? LandingExplosionPrefab { get; private set; }

    /// <summary>
    /// When true, Dispose leaves LandingExplosionPrefab alive so it can outlive this meteor.
    /// </summary>
    public bool HasGivenAwayLandingExplosion { get; set; } = false;
    
    public bool ShouldBeRemoved { get; set; } = false;
    public bool IsDisposed { get; private set; } = false;
    
    /// <summary>
    /// Set at the end of Update, so the landing phase begins on the frame after progress reaches 1.
    /// </summary>
    private bool _isNear = false;
    
    /// <summary>
    /// Landing progress, advanced by LandingSpeed per second and capped at 1.3; reaching 1.0
    /// triggers touchdown.
    /// </summary>
    private float _landingTime = 0.0f;
    private bool _wasFarPreviously = false;
    private bool _wasNearPreviously = false;
    private bool _wasVeryNearPreviously = false;
    private bool _hasLanded = false;
    /// <summary>
    /// Captured on the first near frame; the landing phase interpolates from here toward
    /// LandingPosition.
    /// </summary>
    private Vector3 _positionAtStartOfLandingPhase;
    
    private readonly ParticleSystem _breakAtmosphereFireA;
    private readonly ParticleSystem _breakAtmosphereFireB;
    
    public MeteorInstance(
        Vector3 landingPosition, 
        Vector3 skyDirection, 
        float landingSpeed,
        float scale,
        float normalizedSpawnTime,
        float normalizedLandTime)
    {
        LandingPosition = landingPosition;
        SkyDirection = skyDirection;
        Scale = scale;
        NormalizedTimeOfSpawning = normalizedSpawnTime;
        NormalizedTimeToLandAt = normalizedLandTime;
        LandingSpeed = landingSpeed;
            
        var ray = SkyRay;
        // Starts 800 units along SkyRay facing the landing point; every object created here goes
        // under the map props container.
        MeteorPrefab = Object.Instantiate(VanillaMeteorPrefab, ray.GetPoint(800), 
            Quaternion.LookRotation(LandingPosition - ray.GetPoint(800)), 
            RoundManager.Instance.mapPropsContainer.transform);
        var fires = MeteorPrefab.GetComponentsInChildren<ParticleSystem>();
        // The first two particle systems in the prefab are taken as the atmosphere fires, so the
        // prefab must contain at least two.
        _breakAtmosphereFireA = fires[0];
        _breakAtmosphereFireB = fires[1];
        DistantSpritePrefab = Object.Instantiate(VanillaDistantSpritePrefab, MeteorPrefab.transform.position, 
            Quaternion.identity, RoundManager.Instance.mapPropsContainer.transform);
        LandingExplosionPrefab = null;
    }

    public void Update()
    {
        // Places the current normalized time of day within the window from
        // NormalizedTimeOfSpawning to NormalizedTimeToLandAt; reaching 1 ends the far phase.
        var travelProgress = MathUtils.InverseLerpUnclamped(NormalizedTimeOfSpawning, NormalizedTimeToLandAt, 
            TimeOfDay.Instance.normalizedTimeOfDay);
        
        if (_isNear)
            UpdateNear();
        else
            UpdateFar(travelProgress);

        _isNear = travelProgress >= 1;
    }
    
    private void UpdateFar(float travelProgress)
    {
        var ray = SkyRay;
        
        // On the first far frame every audio source except those tagged Aluminum starts; an
        // Aluminum source is played later in UpdateNear.
        if (!_wasFarPreviously)
        {
            var audioSources = MeteorPrefab.GetComponentsInChildren<AudioSource>();
            for (int i = 0; i < audioSources.Length; i++)
            {
                if (!audioSources[i].CompareTag("Aluminum"))
                    audioSources[i].Play();
            }
            
            _wasFarPreviously = true;
        }
        
        // The target slides from 2700 to 150 units along SkyRay as progress goes from 0 to 1, so
        // progress 0.5 gives 1425. The meteor then eases toward it by 5 × deltaTime each frame
        // instead of snapping.
        var targetPosition = Vector3.Lerp(ray.GetPoint(StartingHeightInSky), ray.GetPoint(150), travelProgress);
            
        MeteorPrefab.transform.position = Vector3.Lerp(MeteorPrefab.transform.position, targetPosition, 5 * Time.deltaTime);
            
        // While the sprite is shown, the meteor stays at a quarter of Scale and the sprite stands
        // in for it, held 380 units from the audio listener on the line toward the meteor and
        // turned to face the listener.
        if (DistantSpritePrefab.activeSelf)
        {   
            var audioListenerPosition = StartOfRound.Instance.audioListener.transform.position;
                        
            var meteorAudioListenerRay = new Ray(audioListenerPosition, MeteorPrefab.transform.position - audioListenerPosition);
                        
            DistantSpritePrefab.transform.LookAt(audioListenerPosition, Vector3.up);
            // Mathf.Lerp clamps its factor, so with the doubled progress the sprite grows from 0.3
            // to full Scale by progress 0.5 and then stays there.
            DistantSpritePrefab.transform.localScale = Vector3.one * Mathf.Lerp(.3f, Scale, travelProgress * 2);
            DistantSpritePrefab.transform.position = meteorAudioListenerRay.GetPoint(380);
            MeteorPrefab.transform.localScale = .25f * Scale * Vector3.one;
            
            // The whistle sound can only be heard when the meteor is behind
            // the distant sprite, so stop playing the whistle sound when the meteor
            // is in front of the distant sprite
            // However, because of inaccuracies with distance measuring, the progress
            // has also been included
            if (Vector3.Distance(audioListenerPosition, MeteorPrefab.transform.position) < Vector3.Distance(audioListenerPosition, DistantSpritePrefab.transform.position)
                && travelProgress > .75f)
            {
                DistantSpritePrefab.SetActive(false);
                PlayNonWhistleSounds();
            }
        }
        else
        {
            // Eases toward a target that grows from a quarter of Scale at progress 0 to full Scale
            // at progress 1.
            MeteorPrefab.transform.localScale = Vector3.Lerp(MeteorPrefab.transform.localScale, Vector3.one * Mathf.Lerp(Scale * .25f, Scale, travelProgress), 5 * Time.deltaTime);
        }

        _breakAtmosphereFireA.transform.localScale = MeteorPrefab.transform.localScale with { z = MeteorPrefab.transform.localScale.z * .72f };
        _breakAtmosphereFireB.transform.localScale = _breakAtmosphereFireA.transform.localScale;
    }
    
    private void UpdateNear()
    {
        // Computed before _landingTime is advanced below, so it reflects the previous frame's
        // value.
        var canSoundHardDistanceMask = _landingTime > .4f;
        
        // This block runs twice. On the first near frame it records the starting position; on the
        // first frame after _landingTime has passed 0.4 it only refreshes the sprite, sounds and
        // flags.
        if (!_wasNearPreviously || (canSoundHardDistanceMask && !_wasVeryNearPreviously))
        {
            DistantSpritePrefab.SetActive(false);
            var audioSources = MeteorPrefab.GetComponentsInChildren<AudioSource>();
            // Sounds restart only if the first audio source has stopped, so sounds already playing
            // are not cut off.
            if (!audioSources[0].isPlaying)
            {
                PlayNonWhistleSounds();
            }
            
            if (!canSoundHardDistanceMask)
            {
                _positionAtStartOfLandingPhase = MeteorPrefab.transform.position;
            }

            _wasNearPreviously = true;
            
            if (canSoundHardDistanceMask)
            {
                _wasVeryNearPreviously = true;
            }
        }
        
        // With the default FallingSpeed of 0.6, the value reaches 1.0 after about 1.7 seconds and
        // the 1.3 cap after about 2.2 seconds.
        _landingTime = Mathf.Min(_landingTime +
                                 Time.deltaTime * LandingSpeed, 1.3f);
        MeteorPrefab.transform.localScale = Vector3.one * Scale;
        _breakAtmosphereFireA.transform.localScale = MeteorPrefab.transform.localScale with { z = MeteorPrefab.transform.localScale.z * .72f };
        _breakAtmosphereFireB.transform.localScale = _breakAtmosphereFireA.transform.localScale;
        // Values above 1 carry the meteor up to 30% of the landing path beyond LandingPosition, so
        // it keeps going into the ground after impact.
        MeteorPrefab.transform.position = Vector3.LerpUnclamped(_positionAtStartOfLandingPhase, LandingPosition, 
            _landingTime);
        
        // Clamp the meteor position at -80 depth so that the meteor doesn't go below
        // whatever this terrain thing is apparenty
        MeteorPrefab.transform.position = MeteorPrefab.transform.position with {y = Mathf.Max(MeteorPrefab.transform.position.y, -80) };
        
        // Because canSoundHardDistanceMask holds the previous value, this fires on the frame
        // _landingTime reaches 0.4. It plays the first Aluminum-tagged source at a random pitch,
        // and only when the local player is outside the factory.
        if (_landingTime >= .4f && !canSoundHardDistanceMask && !GameNetworkManager.Instance.localPlayerController.isInsideFactory)
        {
            var audioSources = MeteorPrefab.GetComponentsInChildren<AudioSource>();
            for (int i = 0; i < audioSources.Length; i++)
            {
                var audioSource = audioSources[i];
                if (audioSource.CompareTag("Aluminum"))
                {
                    audioSource.pitch = Random.Range(.84f, 1.16f);
                    audioSource.Play();
                    break;
                }
            }
        }
        
        // _hasLanded ensures Land starts only once; it runs on TimeOfDay.Instance because this
        // class is not a MonoBehaviour and cannot run coroutines itself.
        if (_landingTime >= 1.0f && !_hasLanded)
        {
            _hasLanded = true;
            TimeOfDay.Instance.StartCoroutine(Land());
        }
    }

    /// <summary>
    /// Starts every audio source on the meteor; a meteor with Scale above 25 has each source's
    /// pitch halved and its range extended by 120 on every call.
    /// </summary>
    private void PlayNonWhistleSounds()
    {
        foreach (var audioSource in MeteorPrefab.GetComponentsInChildren<AudioSource>())
        {
            audioSource.Play();
        }

        if (Scale > 25)
        {
            var audioSources = MeteorPrefab.GetComponentsInChildren<AudioSource>();
            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i].pitch *= .5f;
                audioSources[i].maxDistance += 120;
            }
        }
    }

    private static readonly WaitForSeconds _waitForSeconds0_05 = new WaitForSeconds(.05f);
    private static readonly WaitForSeconds _waitForSeconds0_6 = new WaitForSeconds(.6f);
    /// <summary>
    /// Waits 0.05 seconds after touchdown and sets ShouldBeRemoved 0.6 seconds after the blast; the
    /// explosion is scaled by Scale, and its particle children by 12% of that.
    /// </summary>
    private IEnumerator Land()
    {
        yield return _waitForSeconds0_05;
        
        LandingExplosionPrefab = Object.Instantiate(VanillaMeteorLandingExplosionPrefab, LandingPosition, 
            Quaternion.Euler(-90, 0, 0), RoundManager.Instance.mapPropsContainer.transform);
        LandingExplosionPrefab.transform.localScale = Vector3.one * Scale;
        
        var landingExplosionAudioSources = LandingExplosionPrefab.GetComponentsInChildren<AudioSource>();
        // Inside the factory, only the first source plays, as a non-spatial indoor clip with
        // random pitch and volume, and then the loop stops. Outside, every source plays at a
        // random pitch and is also sent through walkie-talkies.
        for (int i = 0; i < landingExplosionAudioSources.Length; i++)
        {
            if (GameNetworkManager.Instance.localPlayerController.isInsideFactory){
                landingExplosionAudioSources[i].spatialBlend = 0f;
                landingExplosionAudioSources[i].clip = VanillaInsideFactoryMeteorClip;
                landingExplosionAudioSources[i].pitch = Random.Range(.9f, 1.1f);
                landingExplosionAudioSources[i].volume = Random.Range(.2f, .8f);

                landingExplosionAudioSources[i].Play();
                break;
            }

            landingExplosionAudioSources[i].pitch = Random.Range(.9f, 1.1f);
            landingExplosionAudioSources[i].Play();

            WalkieTalkie.TransmitOneShotAudio(landingExplosionAudioSources[i], landingExplosionAudioSources[i].clip);
        }

        foreach (var particleSystem in LandingExplosionPrefab.GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.transform.localScale = LandingExplosionPrefab.transform.localScale * .12f;
        }

        var playerPosition = GameNetworkManager.Instance.localPlayerController.transform.position;

        var highMagnitude = Scale > 36.666668f;
        var distance = Vector3.Distance(GameNetworkManager.Instance.localPlayerController.transform.position, LandingPosition);
        // The fourth argument is Scale × 1.4 but at most Scale + 12, so Scale 8 gives 11.2 and
        // Scale 40 gives 52.
        Landmine.SpawnExplosion(LandingPosition, false, Scale, Mathf.Min(Scale * 1.4f, Scale + 12), 40, 50);
        
        RoundManager.Instance.DestroyTreeAtPosition(LandingPosition, Scale);

        // For Scale 8, a very strong shake applies within 35 units and a long shake within 60. For
        // Scale 40 (high magnitude) the bands are 90 and 150. The push points away from a spot 25
        // or 20 units below the landing point, which lifts the player, and its strength falls with
        // distance: at 22 units it is 110 / 22 = 5.
        if (distance < Mathf.Max(Scale * 1.5f, 35) || highMagnitude && distance < Mathf.Max(Scale * 2f, 90))
        {
            HUDManager.Instance.ShakeCamera(ScreenShakeType.VeryStrong);
            GameNetworkManager.Instance.localPlayerController.externalForceAutoFade += Vector3.Normalize(playerPosition - (LandingPosition - Vector3.up * 25)) * 110 / distance;
        }
        else if (distance < Mathf.Max(Scale * 2f, 60) || highMagnitude && distance < Mathf.Max(Scale * 2.5f, 150))
        {
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Long);
            GameNetworkManager.Instance.localPlayerController.externalForceAutoFade += Vector3.Normalize(playerPosition - (LandingPosition - Vector3.up * 20)) * 85 / distance;
        }
        
        yield return _waitForSeconds0_6;
        
        ShouldBeRemoved = true;
    }
    
    /// <summary>
    /// IsDisposed makes repeated calls do nothing; the explosion is kept when
    /// HasGivenAwayLandingExplosion is set.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!IsDisposed)
        {
            Object.Destroy(MeteorPrefab);
            Object.Destroy(DistantSpritePrefab);

            if (!HasGivenAwayLandingExplosion)
            {
                Object.Destroy(LandingExplosionPrefab);
            }

            IsDisposed = true;
        }
    }

    ~MeteorInstance()
    {
        Dispose(false);
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
    
/// <summary>
/// One weighted entry of the MeteorScales setting: an average scale, its deviation and a weight.
/// </summary>
public record MeteorScales(float Average, float Deviation, float Weight);

public static class MeteorScalesUtils
{
    /// <summary>
    /// Every semicolon entry must be three colon parts that parse as floats, all positive, with
    /// average above deviation. The default passes, "8:8:100" fails because 8 − 8 is 0, and a
    /// trailing semicolon fails because its empty entry splits into one part.
    /// </summary>
    public static bool IsValidList(string scalesList)
    {
        var configurations = scalesList.Split(";");
        foreach (var configuration in configurations)
        {
            var values = configuration.Split(':');

            if (values.Length != 3) return false;

            if (!float.TryParse(values[0], out float average))
                return false;

            if (!float.TryParse(values[1], out float deviation))
                return false;

            if (!float.TryParse(values[2], out float weight))
                return false;

            if (average <= 0)
                return false;

            if (deviation <= 0)
                return false;

            // Values must be bigger than 0
            if (average - deviation <= 0)
                return false;

            if (weight <= 0)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Parses without checking, so the input should first pass IsValidList: float.Parse throws on a
    /// malformed number, and a missing part causes an index error.
    /// </summary>
    public static List<MeteorScales> StringToList(string scalesList)
    {
        var list = new List<MeteorScales>();
        var configurations = scalesList.Split(";");
        foreach (var configuration in configurations)
        {
            var values = configuration.Split(':');
            var average = float.Parse(values[0]);
            var deviation = float.Parse(values[1]);
            var weight = float.Parse(values[2]);
            list.Add(new MeteorScales(average, deviation, weight));
        }

        return list;
    }
}
