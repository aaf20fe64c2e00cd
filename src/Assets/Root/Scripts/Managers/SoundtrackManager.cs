/*
 * Plays music and sound effects by sending MMSoundManager events, and muffles audio through
 * low-pass parameters on an AudioMixer, in response to events on the app's event bus. When a world
 * scene loads, two songs start, looked up by name in the music package: ambience at full volume
 * and combat at volume zero. Room-start and waves-finished events then crossfade between the two
 * by their play IDs. Scene unloads and run completion fade out, then free, every song this class
 * tracks. Pause and unpause fade the mixer filters, and the room handlers are subscribed only
 * between run start and run completion.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Audio;                // for audiomixer
using MoreMountains.Feedbacks;          // for feelfeedbacks
using System.Collections;               // for coroutines
using System;

namespace Dorradex.Managers
{
    public class SoundtrackManager : MonoBehaviour
    {
        /// <summary>
        /// Taken from AppController in Start; OnDestroy returns early while it is null, so it
        /// unsubscribes nothing if Start never ran.
        /// </summary>
        IEventBus eventBus;

        [SerializeField] private AudioMixer audioMixer;
        /// <summary>
        /// Filled from musicPackage in InitializeSongs in package order; a song's index here
        /// becomes its MMSoundManager play ID.
        /// </summary>
        private List<SoundGroup> songs;

        [SerializeField] private AudioPackage musicPackage;
        [SerializeField] private AudioPackage dialogPackage;
        [SerializeField] private AudioPackage uiPackage;

        /// <summary>
        /// World whose songs were last started; PlayBossSong uses it when called without a scene.
        /// </summary>
        private Scene currentWorld = Scene.NULL_SCENE;
        private Scene prevScene = Scene.NULL_SCENE;

        /// <summary>
        /// Play IDs of the songs started by PlaySong, in start order; SwitchTracks reads only the
        /// first two, so it expects exactly one ambience/combat pair.
        /// </summary>
        [SerializeField] private List<int> idsPlaying;
        /// <summary>
        /// ID of the song most recently started with volume above zero, meaning the audible one of
        /// the pair; SwitchTracks moves it to the other ID.
        /// </summary>
        int idPlaying;
        int currentAudioSource;
        /// <summary>
        /// Sources returned by the play events; IsSongPlaying matches them by clip name and
        /// StopAllSongs frees them.
        /// </summary>
        [SerializeField] private List<AudioSource> audioSources;

        #region Setup
        private void Start()
        {
            // initialize eventBus
            eventBus = AppController.Instance.GetEventManager();
            // subscribe to events
            eventBus.Subscribe<OnSceneLoaded>(OnSceneLoaded);
            eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Subscribe<OnGamePaused>(OnGamePaused);
            eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnRunStarted>(OnRunStarted);
            // OnWavesFinished and OnRoomStarted are not subscribed here; OnRunStarted adds them
            // for the length of a run.
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);


            // Must run before the first PlaySong call, which loops over songs.
            InitializeSongs();
            // Replaces any serialized list with an empty one, so only sources started at runtime
            // are tracked.
            audioSources = new List<AudioSource>();
        }
        private void OnDestroy()
        {
            if (eventBus == null)
            {
                return;
            }
            eventBus.Unsubscribe<OnSceneLoaded>(OnSceneLoaded);
            eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
            eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);


            // Also removes the run-only handlers, in case the object is destroyed during a run.
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);

            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnRunStarted>(OnRunStarted);
        }

        /// <summary>
        /// Player-facing volume lives in the MMSoundManager settings asset per track, separate from
        /// the volume given to PlaySong.
        /// </summary>
        public float GetTrackVolume(MMSoundManager.MMSoundManagerTracks track)
        {
            return MMSoundManager.Instance.settingsSo.GetTrackVolume(track);
        }

        public void SetTrackVolume(MMSoundManager.MMSoundManagerTracks track, float newVolume)
        {
            MMSoundManager.Instance.settingsSo.SetTrackVolume(track, newVolume);
        }

        #endregion

        #region Music Methods
        /// <summary>
        /// Initializes songs. Should only be invoked at start because songs are part of the prefab
        /// </summary>
        private void InitializeSongs()
        {
            songs = new List<SoundGroup>();
            // Without a package the list stays empty, so every PlaySong call finds no match and
            // does nothing.
            if (!musicPackage)
            {
                Debug.Log("Songs cannot be found!");
                return;
            }
            for (int i = 0; i < musicPackage.sounds.Count; i++)
            {
                songs.Add(musicPackage.sounds[i]);
            }
        }

        /// <summary>
        /// Plays a song
        /// </summary>
        /// <param name="name">The name of the AudioClip that you want to play</param>
        /// <param name="fade">Duration of fade in seconds</param>
        /// <param name="volume">Volume of the song, usually 0 or 1. Control volume by using SettingsSO in the MMTrack</param>
        public void PlaySong(string name, float fade, int volume = 1)
        {
            // Linear search by group name; a match with no sounds is skipped and the search
            // continues, while a match with sounds returns whether or not it was started.
            for (int i = 0; i < songs.Count; i++)
            {
                if (name == songs[i].name)
                {
                    if (songs[i].sounds.Count > 0)
                    {
                        // The check compares clip names of playing sources, so the group's first
                        // clip name is what prevents a second copy.
                        if (!IsSongPlaying(name))
                        {
                            MMSoundManagerPlayOptions playOptions = songs[i].sounds[0].options;
                            playOptions.MmSoundManagerTrack = musicPackage.trackType;
                            // Looping is forced, so a song only ends when StopAllSongs fades and
                            // frees its source.
                            playOptions.Persistent = true;
                            playOptions.Loop = true;
                            playOptions.Volume = volume;
                            // The group index becomes the ID; for example the third group gets ID
                            // 2, which later fade events target.
                            playOptions.ID = i;
                            

                            idsPlaying.Add(i);

                            // initialize the playing id
                            if (volume > 0)
                            {
                                idPlaying = i;
                            }

                            // fade if fade value is greater than 0
                            if (fade > 0)
                            {
                                
                                playOptions.Fade = true;
                                playOptions.FadeDuration = fade;
                            }
                            AudioSource source =  MMSoundManagerSoundPlayEvent.Trigger(songs[i].sounds[0].clip, playOptions);
                            audioSources.Add(source);

                            currentAudioSource = currentAudioSource == 0 ? 1 : 0;
                        }
                        return;
                    }
                }
            }
        }

        public bool IsSongPlaying(string newName)
        {
            for (int i = 0; i < audioSources.Count; i++)
            {
                // Sources freed by StopAllSongs have already been removed from the list, so a
                // stopping song no longer counts as playing.
                if (newName == audioSources[i].clip.name)
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerator StopAllSongs(float fade)
        {
            // The lists are copied and then cleared before the first yield, so PlaySong calls made
            // during the fade see empty lists and can start and track new songs.
            List<int> ids = idsPlaying.Copy();
            List<AudioSource> tempAudios = audioSources.Copy();

            idsPlaying.Clear();
            audioSources.Clear();

            foreach(int id in ids)
            {
                // Each ID is faded linearly to 0 over fade seconds.
                MMSoundManagerSoundFadeEvent.Trigger(id, fade, 0, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            }
            // Real time is used so the stop still finishes while the game is paused with a time
            // scale of 0.
            yield return new WaitForSecondsRealtime(fade);

            foreach(AudioSource source in tempAudios)
            {
                // Sources are freed only after the fade has had time to finish.
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, 0, source);
            }
        }

        /// <summary>
        /// Switches between two audio tracks, one faded down and another faded up
        /// </summary>
        /// <param name="fade">Duration of the crossfade in seconds</param>
        public void SwitchTracks(float fade)
        {
            // Needs at least two entries in idsPlaying, or indexing throws. With ids [4, 5] and
            // idPlaying 4, unplayed is 5, so 4 fades to 0 and 5 fades to 1, and idPlaying becomes
            // 5; the next call reverses this.
            int unplayed = idPlaying == idsPlaying[0] ? idsPlaying[1] : idsPlaying[0];
            MMSoundManagerSoundFadeEvent.Trigger(idPlaying, fade, 0, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            MMSoundManagerSoundFadeEvent.Trigger(unplayed, fade, 1, new MMTweenType(MMTween.MMTweenCurve.LinearTween));

            idPlaying = unplayed;
        }

        public void PlayBossSong(int phase, Scene scene = Scene.NULL_SCENE)
        {
            // StartCoroutine runs StopAllSongs up to its first yield at once, so the lists are
            // already cleared and the boss song below is tracked on its own.
            StartCoroutine(StopAllSongs(0.5f));
            // An explicit scene overrides currentWorld.
            switch (scene == Scene.NULL_SCENE ? currentWorld : scene)
            {
                
                case Scene.World1:
                    PlaySong("W1_Boss", 0, 1);
                    break;
                case Scene.World2:
                    PlaySong("W2_Boss", 0, 1);
                    break;
                case Scene.World3:
                    PlaySong("W3_Boss", 0, 1);
                    break;
                case Scene.World4:
                    PlaySong("W4_Boss", 0, 1);
                    break;
                case Scene.TrainingWorld:
                    PlaySong("W1_Boss", 0, 1);
                    break;
                // Phases other than 0 and 1, or scenes not listed, play nothing, though the music
                // above has still been stopped.
                case Scene.WorldFinal:
                    if (phase == 0)
                    {
                        PlaySong("WF_Boss_PhaseOne", 0, 1);
                    }
                    else if (phase == 1)
                    {
                        PlaySong("WF_Boss_PhaseTwo", 0, 1);
                    }
                    break;
            }
        }
        #endregion
        #region Sound Methods
        // Do not support multiple simultaneous sounds of the same name but can have multiple different sounds of the same name
        // Play the UI sounds. Basically just cus so i dont have to pass in the audio package every time I want to play a sound
        public void PlayUISound(string name)
        {
            PlaySoundFromAudioPack(name, uiPackage);
        }
        public void PlayDialogSound(string name)
        {
            PlaySoundFromAudioPack(name, dialogPackage);
        }

        private void PlaySoundFromAudioPack(string name, AudioPackage pack)
        {
            // The loop does not stop at the first match, so every group with this name plays one
            // clip.
            for (int i = 0; i < pack.sounds.Count; i++)
            {
                if (name == pack.sounds[i].name)
                {
                    // Integer Range excludes its upper bound, so this picks a variant from 0 to
                    // Count - 1.
                    int id = UnityEngine.Random.Range(0, pack.sounds[i].sounds.Count);

                    MMSoundManagerPlayOptions playOptions = pack.sounds[i].sounds[id].options;

                    // A random ID from 300 to 999 keeps these sounds apart from song IDs, which
                    // are indices in the music list.
                    playOptions.ID = UnityEngine.Random.Range(300, 1000);
                    playOptions.MmSoundManagerTrack = pack.trackType;

                    MMSoundManagerSoundPlayEvent.Trigger(pack.sounds[i].sounds[id].clip, playOptions);
                }
            }
        }

        #endregion
        #region Event Callbacks
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            // 22000 Hz is above the range of human hearing, so this cutoff effectively removes the
            // muffling.
            audioMixer.SetFloat("LowPassMusic", 22000);
            audioMixer.SetFloat("LowPassSfx", 22000);
        }

        private void OnSceneLoaded(OnSceneLoaded eventdata)
        {
            switch (eventdata.SceneLoaded)
            {
                // Logo stops music quickly and resets both filters.
                case Scene.Logo:
                    StartCoroutine(StopAllSongs(0.1f));
                    audioMixer.SetFloat("LowPassMusic", 22000);
                    audioMixer.SetFloat("LowPassSfx", 22000);
                    break;
                case Scene.Start:
                    PlaySong("Menu", 2, 1);
                    break;

                case Scene.Hub:
                    PlaySong("Hub", 2, 1);
                    break;
                case Scene.RunHub:
                    PlaySong("Hub", 2, 1);
                    break;

                // Both songs fade in over 2 seconds; the pair becomes idsPlaying[0] and [1] for
                // SwitchTracks once the unload stop has cleared the lists.
                case Scene.World1:
                    PlaySong("W1_Ambience", 2, 1);
                    PlaySong("W1_Combat", 2, 0);
                    currentWorld = Scene.World1;
                    break;

                case Scene.World2:
                    PlaySong("W2_Ambience", 2, 1);
                    PlaySong("W2_Combat", 2, 0);
                    currentWorld = Scene.World2;
                    break;

                case Scene.World3:
                    PlaySong("W3_Ambience", 2, 1);
                    PlaySong("W3_Combat", 2, 0);
                    currentWorld = Scene.World3;
                    break;
                case Scene.World4:
                    PlaySong("W4_Ambience", 2, 1);
                    PlaySong("W4_Combat", 2, 0);
                    currentWorld = Scene.World4;
                    break;
                case Scene.TrainingWorld:
                    PlaySong("W3_Ambience", 2, 1);
                    PlaySong("W3_Combat", 2, 0);
                    currentWorld = Scene.TrainingWorld;
                    break;
                case Scene.SurvivalChamber:
                    // Stopping first empties the tracking lists synchronously, so the two songs
                    // below form the pair. Recording TrainingWorld makes PlayBossSong choose
                    // W1_Boss.
                    StartCoroutine(StopAllSongs(0.2f));
                    PlaySong("W3_Ambience", 2, 1);
                    PlaySong("W3_Combat", 2, 0);
                    currentWorld = Scene.TrainingWorld;
                    break;
                case Scene.WorldFinal:
                    currentWorld = Scene.WorldFinal;
                    PlaySong("WF_Ambience", 2, 1);
                    PlaySong("WF_Combat", 2, 0);
                    break;
                default:
                    break;
            }
        }

        private void OnSceneStartedUnloading(OnSceneStartedUnloading eventdata)
        {
            prevScene = eventdata.SceneUnloaded;
            // Every listed scene gets the same 0.5 second stop; scenes not listed keep their songs
            // playing into the next scene.
            switch (eventdata.SceneUnloaded)
            {
                case Scene.Start:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.Run:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.RunHub:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.World1:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.World2:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.World3:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.World4:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case Scene.Hub:
                case Scene.TrainingWorld:
                case Scene.Death:
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
            }
        }

        private void OnRoomStarted(OnRoomStarted eventdata)
        {
            // Entering a combat room fades to the combat song and OnWavesFinished fades back.
            // SwitchTracks only toggles, so the two stay in step only when each combat room start
            // is followed by one waves-finished event.
            if (eventdata.Room.IsCombatRoom())
            {
                SwitchTracks(1f);
            }
        }

        private void OnWavesFinished(OnWavesFinished eventdata)
        {
            if (eventdata.Room.IsCombatRoom())
            {
                SwitchTracks(1f);
            }
        }

        private void OnRunStarted(OnRunStarted eventData)
        {
            // resubscribe, only genuinely subscribe to these things at the start of a run only, 
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
            
            // These handlers live only during a run; OnRunCompleted removes them.
            eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);


            // Lifts the effects muffle that RunCompletedMuteSoundTrack applied after the previous
            // run.
            audioMixer.SetFloat("LowPassSfx", 22000);

        }

        private void OnRunCompleted(OnRunCompleted eventdata)
        {
            StartCoroutine(StopAllSongs(0.5f));
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);


            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
            // Three seconds after completion, the sound effects are filtered down.
            StartCoroutine(RunCompletedMuteSoundTrack());
        }

        private void OnGamePaused(OnGamePaused eventdata)
        {
            // The music cutoff moves to 239 and the effects cutoff to 0 over 0.5 seconds. The fade
            // advances on unscaled time, so it runs while paused.
            StartCoroutine(FadeAudioMixerParmeter("LowPassMusic", 239, 0.5f));
            StartCoroutine(FadeAudioMixerParmeter("LowPassSfx", 0, 0.5f));
        }
        private void OnGameUnpaused(OnGameUnpaused eventdata)
        {
            StartCoroutine(FadeAudioMixerParmeter("LowPassMusic", 22000, 0.5f));
            StartCoroutine(FadeAudioMixerParmeter("LowPassSfx", 22000, 0.5f));
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// Coroutine helper function for muffling the sound effects a few seconds after a run is completed
        /// </summary>
        IEnumerator RunCompletedMuteSoundTrack()
        {
            // WaitForSeconds uses scaled time, so this delay stretches with the time scale and
            // stalls while it is 0.
            yield return new WaitForSeconds(3f);
            StartCoroutine(FadeAudioMixerParmeter("LowPassSfx", 0, 1));
        }

        /// <summary>
        /// Coroutine helper function for fading an audio mixer parameter to a value over time
        /// </summary>
        IEnumerator FadeAudioMixerParmeter(string parameter, float finalValue, float duration)
        {
            // The current mixer value is the starting point, so a fade that starts mid-fade
            // continues from wherever the value is.
            audioMixer.GetFloat(parameter, out float firstvalue);
            float value = firstvalue;
            // Units per second; 22000 to 0 over 0.5 seconds gives -44000, about 733 per frame at
            // 60 frames per second.
            float speed = (finalValue - firstvalue) / duration;
            do
            {
                value += speed * Time.unscaledDeltaTime;
                audioMixer.SetFloat(parameter, value);

                // Overshoot is clamped after SetFloat, so the mixer may hold a value slightly past
                // the target for one frame. If start equals target, the loop ends after one frame.
                if (speed > 0 && value > finalValue)
                {
                    value = finalValue;
                }
                else if (speed < 0 && value < finalValue)
                {
                    value = finalValue;
                }
                yield return null;
            } while (value != finalValue);

            // Applies the exact target, because the clamped value was never written inside the
            // loop.
            audioMixer.SetFloat(parameter, finalValue);
        }
        #endregion
    }
}
