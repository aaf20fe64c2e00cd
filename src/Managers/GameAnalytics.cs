/*
 * Turns gameplay events from the shared event bus into Unity Analytics custom events, but only
 * when analyticsEnabled is set in the inspector. Start subscribes each handler and OnDestroy
 * removes them. Most handlers build a name/value dictionary, send it with Analytics.CustomEvent
 * and log the returned result. Per-world time and DNA are sent as differences from baselines:
 * OnRunStarted resets the baselines, and OnWorldFinished sends the deltas and then moves the
 * baselines forward. Room duration works the same way through timerOnRoomStart, which
 * OnRoomStarted records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Dorradex.Managers;
using UnityEngine.Analytics;

namespace Dorradex.Managers
{
    public class GameAnalytics : MonoBehaviour
    {
        /// <summary>
        /// Gates both the subscriptions and every handler body; when it is false, nothing except
        /// OnEnemyKillSpecimenOne is ever sent.
        /// </summary>
        [SerializeField] private bool analyticsEnabled;
        private AppController app;
        private IEventBus eventBus;

        //Skills
        public struct SkillCounter
        {
            public int total;
            public int blue;
            public int red;
            public int green;
            public int purple;
        }

        /// <summary>
        /// DNA
        /// </summary>
        private int dnaCurrencyUntilThen = 0;

        //Skills
        private SkillCounter worldSkills;
        /// <summary>
        /// Reset at the start of each run, and its total is reported as "Skills" in the
        /// run-completion event.
        /// </summary>
        private SkillCounter runSkills;

        //Timer
        private float timeUntilThen = 0;

        /// <summary>
        /// Run-timer reading taken when the current room started; OnRoomFinished subtracts it to
        /// get the room's duration.
        /// </summary>
        private float timerOnRoomStart = 0;

        private void Start()
        {
            // Cached whether or not analytics is enabled, because OnWorldFinished and
            // OnRunCompleted read progression data through it.
            app = AppController.Instance;

            if (analyticsEnabled)
            {
                eventBus = AppController.Instance.GetEventManager();

                eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
                eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);

                eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
                eventBus.Subscribe<OnWorldFinished>(OnWorldFinished);

                eventBus.Subscribe<OnRunStarted>(OnRunStarted);
                eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);

                eventBus.Subscribe<OnQuestCompleted>(OnQuestCompleted);
                eventBus.Subscribe<OnChallengeCompleted>(OnChallengeCompleted);
            }
        }

        private void OnDestroy()
        {
            // eventBus is assigned only when analytics was enabled in Start, so the null check
            // covers both a disabled component and one destroyed before Start ran.
            if(eventBus != null && analyticsEnabled)
            {
                eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
                eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);

                eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
                eventBus.Unsubscribe<OnWorldFinished>(OnWorldFinished);

                eventBus.Unsubscribe<OnRunStarted>(OnRunStarted);
                eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);

                eventBus.Unsubscribe<OnQuestCompleted>(OnQuestCompleted);
                eventBus.Unsubscribe<OnChallengeCompleted>(OnChallengeCompleted);
            }
        }

        private void OnChallengeCompleted(OnChallengeCompleted eventData)
        {
            if (analyticsEnabled)
            {
                string eventName = nameof(OnChallengeCompleted);
                Dictionary<string, object> eventValue = new Dictionary<string, object>();
                eventValue.Add("Challenge", eventData.ChallengeData.id);

                var result = Analytics.CustomEvent(eventName, eventValue);
                Debug.Log(nameof(OnChallengeCompleted) + " " + result.ToString());
            }
        }

        private void OnQuestCompleted(OnQuestCompleted eventData)
        {
            if (analyticsEnabled)
            {
                string eventName = nameof(OnQuestCompleted);
                Dictionary<string, object> eventValue = new Dictionary<string, object>();
                eventValue.Add("Quest", eventData.QuestId);

                var result = Analytics.CustomEvent(eventName, eventValue);
                Debug.Log(nameof(OnQuestCompleted) + " " + result.ToString());
            }
        }

        private void OnRoomStarted(OnRoomStarted eventData)
        {
            if (analyticsEnabled)
            {
                // Only the run timer is sampled here; the room event itself is sent when the room
                // finishes.
                timerOnRoomStart = RunManager.Instance.GetRunTimerInSeconds();
            }
        }

        private void OnRoomFinished(OnRoomFinished eventData)
        {
            if (analyticsEnabled)
            {
                // The event name includes the ordinal of the worlds completed so far, e.g. 2 gives
                // "OnRoomFinsihedOrder_Second_Time". A count outside 1 to 6 leaves nothing between
                // the underscores.
                string eventName = "OnRoomFinsihedOrder_" + ParseNumToOrder(RunManager.Instance.GetWorldsCompleted()) + "_Time";
                Dictionary<string, object> eventValue = new Dictionary<string, object>();
                eventValue.Add("World", RunManager.Instance.GetCurrentWorld());
                // Elapsed room time, e.g. a run timer at 95 s with a room started at 80 s reports
                // 15.
                eventValue.Add("Time", RunManager.Instance.GetRunTimerInSeconds() - timerOnRoomStart);

                var result = Analytics.CustomEvent(eventName, eventValue);
                Debug.Log(nameof(OnRoomFinished) + " " + result.ToString());
            }
        }

        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            if (analyticsEnabled)
            {
                // The struct is a value-type field, so its counters are zeroed in place at each
                // world load.
                worldSkills.total = 0;
                worldSkills.blue = 0;
                worldSkills.red = 0;
                worldSkills.green = 0;
                worldSkills.purple = 0;
            }
        }

        private void OnWorldFinished(OnWorldFinished eventData)
        {
            if (analyticsEnabled)
            {
                string eventName = nameof(OnWorldFinished);
                Dictionary<string, object> eventValue = new Dictionary<string, object>();
                eventValue.Add("World", eventData.WorldFinished);
                eventValue.Add("Order", RunManager.Instance.GetWorldsCompleted());

                // Only this first event's result is logged; the time and DNA events below are sent
                // without checking their result.
                var result = Analytics.CustomEvent(eventName, eventValue);
                Debug.Log(nameof(OnWorldFinished) + " " + result.ToString());

                //Time
                string eventNameTime = "OnWorld" + eventData.WorldFinished.ToString() + "EndOrder_" + ParseNumToOrder(RunManager.Instance.GetWorldsCompleted()) + "_Time";
                Dictionary<string, object> eventValueTime = new Dictionary<string, object>();
                eventValueTime.Add("Time", RunManager.Instance.GetRunTimerInSeconds() - timeUntilThen);

                Analytics.CustomEvent(eventNameTime, eventValueTime);

                //DNA
                string eventNameDna = "OnWorldEndOrder_" + ParseNumToOrder(RunManager.Instance.GetWorldsCompleted()) + "_Dna";
                Dictionary<string, object> eventValueDna = new Dictionary<string, object>();
                // DNA earned during this world only, e.g. run DNA 250 with a baseline of 100 gives
                // 150.
                eventValueDna.Add("Dna", app.GetProgressionManager().GetRunDNA() - dnaCurrencyUntilThen);

                Analytics.CustomEvent(eventNameDna, eventValueDna);

                // The baselines are moved forward only after both deltas have been sent, so the
                // next world measures from this point; doing it earlier would report zero.
                dnaCurrencyUntilThen = app.GetProgressionManager().GetRunDNA();

                timeUntilThen = RunManager.Instance.GetRunTimerInSeconds();
            }
        }

        private void OnRunStarted(OnRunStarted eventData)
        {
            if (analyticsEnabled)
            {
                // Resetting the baselines here makes the first world's deltas equal the run totals
                // so far.
                dnaCurrencyUntilThen = 0;

                runSkills.total = 0;
                runSkills.blue = 0;
                runSkills.red = 0;
                runSkills.green = 0;
                runSkills.purple = 0;

                timeUntilThen = 0;
            }
        }

        private void OnRunCompleted(OnRunCompleted eventData)
        {
            if (analyticsEnabled)
            {
                string eventName = nameof(OnRunCompleted);
                Dictionary<string, object> eventValue = new Dictionary<string, object>();
                eventValue.Add("Character", eventData.Player.GetCharacterType());
                // Success is taken as the player not being dead when the run completes.
                eventValue.Add("Succesful Run", !eventData.PlayerIsDead);
                eventValue.Add("Worlds Completed", RunManager.Instance.GetWorldsCompleted());
                eventValue.Add("Run Time", eventData.GetTimeInSeconds());

                eventValue.Add("Skills", runSkills.total);
                eventValue.Add("Cells Amount", app.GetProgressionManager().GetCells());
                eventValue.Add("Generic DNA", app.GetProgressionManager().GetRunDNA());

                var result = Analytics.CustomEvent(eventName, eventValue);
                Debug.Log(nameof(OnRunCompleted) + " " + result.ToString());

                // If player succesfully finished run
                if (!eventData.PlayerIsDead)
                {
                    //Time
                    string eventNameTimeSucc = "OnSuccessfulRunTime";
                    Dictionary<string, object> eventValueTimeSucc = new Dictionary<string, object>();
                    eventValueTimeSucc.Add("Time", eventData.GetTimeInSeconds());

                    Analytics.CustomEvent(eventNameTimeSucc, eventValueTimeSucc);

                    //Characters
                    string eventNameCharac = "OnSuccessfulRunCharacter";
                    Dictionary<string, object> eventValueCharac = new Dictionary<string, object>();
                    eventValueCharac.Add("Character", eventData.Player.GetCharacterType());

                    Analytics.CustomEvent(eventNameCharac, eventValueCharac);
                }
            }
        }

        public void OnEnemyKillSpecimenOne()
        {
            // Sent without checking analyticsEnabled and with no parameters; it is public and is
            // not driven by the event bus.
            Analytics.CustomEvent("SpecimenOneEnemyKill");
        }

        /// <summary>
        /// Maps 1–6 to the ordinal words used in event names. Any other value, including 0 before a
        /// world is completed, returns an empty string.
        /// </summary>
        private string ParseNumToOrder(int num)
        {

            switch (num)
            {
                case 1:
                    return "First";

                case 2:
                    return "Second";

                case 3:
                    return "Third";

                case 4:
                    return "Forth";

                case 5:
                    return "Fifth";

                case 6:
                    return "Sixth";
            }

            return "";
        }
    }
}
