/*
 * Gives a GameObject named sound events that play a random clip from an AudioPackage group through
 * the MoreMountains sound manager. Every started sound is recorded by name and ID, so Stop(name)
 * and StopAll can later stop and free it. InitializeEntityAudioPackage must run before Play, Stop
 * or StopAll, since it creates that record list and subscribes to scene unloading. Awake calls it,
 * and the initialized flag makes later calls do nothing. OnEnable and OnDisable play the groups
 * named by the serialized keys, and scene unloading stops everything this entity started.
 */
using System;
using System.Collections.Generic;
using Dorradex.Managers;
using MoreMountains.Tools;
using UnityEngine;

[Serializable]
public class Sound
{
    public AudioClip clip = null;
    public MMSoundManagerPlayOptions options = MMSoundManagerPlayOptions.Default;
    
}

[Serializable]
public class SoundGroup
{
    public string name = null;
    public bool useLocalAudioSource = false;
    
    [SerializeField]
    public List<Sound> sounds;
    public bool forceSfxSpatialBlend = true;
}

public class AudioEntity : MonoBehaviour
{
    /// <summary>
    /// Pairs the group name that was played with the sound manager ID given to it, so sounds can be
    /// found again by name.
    /// </summary>
    private struct PooledAudioEntitySound
    {
        public string name;
        public int id;
    }
    
    private IEventBus eventBus = null;
    private AudioSource audioSource = null;
    private bool initialized = false;

    [Tooltip("Add an audio source here in case you want to use a specific one")]
    [Header("EVENT KEYS")]
    [SerializeField] private string onEnable = "OnEnable";
    [SerializeField] private string onDisable = "OnDisable";
    [SerializeField] private AudioPackage audioPackage = null;
    /// <summary>
    /// Gets an entry for every clip PlayRandom starts; only Stop and StopAll remove entries.
    /// </summary>
    List<PooledAudioEntitySound> pooledSounds;
    /// <summary>
    /// Read by OnDisable to tell a disable that comes right after initialization apart from a
    /// normal one.
    /// </summary>
    private float initializationTime;

    private void Awake()
    {
        InitializeEntityAudioPackage();
    }

    public void InitializeEntityAudioPackage()
    {
        // A second call, from Awake or from outside, would subscribe twice and reset the pooled
        // list, so it returns at once.
        if (initialized) return;
        initialized = true;
        
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
        
        if (TryGetComponent<AudioSource>(out var source))
        {
            audioSource = source;
        }

        pooledSounds = new List<PooledAudioEntitySound>();
        
        initializationTime = Time.timeSinceLevelLoad;
        
        // Plays only if the package has a group named "OnAwake"; otherwise Play finds no match and
        // does nothing.
        Play("OnAwake");
    }
    
    public void Play(string name, Vector3? location = null)
    {
        // Every group whose name matches plays, so two groups with the same name each start one
        // clip.
        for (int i = 0; i < audioPackage.sounds.Count; i++)
        {
            if (name == audioPackage.sounds[i].name)
            {
                PlayRandom(i, name, location);
            }
        }
    }

    private void PlayRandom(int index, string name, Vector3? location = null)
    {
        if (audioPackage.sounds[index].sounds.Count > 0)
        {
            // The integer Range excludes its upper bound, giving an index from 0 to Count-1.
            int random_index = UnityEngine.Random.Range(0, audioPackage.sounds[index].sounds.Count);
            
            MMSoundManagerPlayOptions options = audioPackage.sounds[index].sounds[random_index].options;
            options.MmSoundManagerTrack = audioPackage.trackType;
            // The sum falls between 1005 and 1999996, for example 1005 + 0 at the low end and
            // 999998 + 999998 at the high end.
            options.ID = UnityEngine.Random.Range(1005,999999) + UnityEngine.Random.Range(0, 999999);
            
            pooledSounds.Add(new PooledAudioEntitySound
            {
                name = name,
                id = options.ID
            });

            // Only the Sfx track is given a world position and spatial blend; other tracks keep
            // the options as authored.
            if (audioPackage.trackType == MMSoundManager.MMSoundManagerTracks.Sfx)
            {
                // Without an explicit location, the sound plays at the entity's current position.
                options.Location = location.HasValue ? location.Value : transform.position;
                options.SpatialBlend = (audioPackage.sounds[index].forceSfxSpatialBlend ? 1f : options.SpatialBlend);   
            }

            // The sound manager is told to recycle this object's own AudioSource, adding one if
            // the object has none, and the source it returns is kept for the next call.
            if (audioPackage.sounds[index].useLocalAudioSource)
            {
                if (!gameObject.GetComponent<AudioSource>())
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
                audioSource.playOnAwake = false;
                options.RecycleAudioSource = audioSource;
                audioSource = MMSoundManagerSoundPlayEvent.Trigger(audioPackage.sounds[index].sounds[random_index].clip, options);      
            }
        
            else
            { 
                MMSoundManagerSoundPlayEvent.Trigger(audioPackage.sounds[index].sounds[random_index].clip, options);
                
            }
        }
    }

    public void Stop(string name)
    {
        // Decrementing i after RemoveAt makes the loop check the element that shifted into the
        // freed slot.
        for (int i = 0; i < pooledSounds.Count; i++)
        {
            if (pooledSounds[i].name == name)
            {
                // Each ID gets Stop and then Free, so the manager both stops the sound and
                // releases it.
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Stop, pooledSounds[i].id);
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, pooledSounds[i].id);
                
                pooledSounds.RemoveAt(i);
                i--;
            }
        }
    }
    
    public void StopAll()
    {
        for (int i = 0; i < pooledSounds.Count; i++)
        {
            MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Stop, pooledSounds[i].id);
            MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, pooledSounds[i].id);
        }
        
        pooledSounds.Clear();
    }

    private void OnSceneStartedUnloading(OnSceneStartedUnloading eventData)
    {
        StopAll();
    }

    void OnEnable()
    {
        Play(onEnable);
    }

    void OnDisable()
    {
        // A disable within 0.01 s of initialization stops every sound this entity started instead
        // of playing the disable group.
        if (Time.timeSinceLevelLoad - initializationTime > 0.01f)
        {
            Play(onDisable);
        }
        else
        {
            StopAll();
        }
    }

    public void OnDestroy()
    {
        if (eventBus != null)
        {
            // eventBus stays null when InitializeEntityAudioPackage never ran, and then there is
            // nothing to unsubscribe.
            eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
        }
    }
}
