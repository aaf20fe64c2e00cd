// The host's part for services, audio, cameras, cutscenes and dev tools: the boot object's audio
// packages and mixer, analytics and dev keys; the Cutscenes scene (cutscenes and credits); the leaderboards screen.
using System.Collections.Generic;
using System.Reflection;
using Dorradex.Managers;
using RemoteConfig.HolidaySeason;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Audio;
using Scene = Dorradex.Managers.Scene;
using Tracks = MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks;

namespace DorradexExample {
	public static partial class Host {
		/// <summary>
		/// Names of the music sound groups; AudioPack turns each of these 18 names into a group
		/// holding one clip of the same name, in this order.
		/// </summary>
		static readonly string[] Songs = { "Menu", "Hub", "W1_Ambience", "W1_Combat", "W2_Ambience", "W2_Combat", "W3_Ambience", "W3_Combat",
			"W4_Ambience", "W4_Combat", "WF_Ambience", "WF_Combat", "W1_Boss", "W2_Boss", "W3_Boss", "W4_Boss", "WF_Boss_PhaseOne", "WF_Boss_PhaseTwo" };

		/// <summary>
		/// Registers three parts by scene name (Boot, Start and Run), each a callback given that
		/// scene's root, plus a builder that makes the whole Cutscenes scene from code.
		/// </summary>
		static partial void RegisterServices () {
			AddPart("Boot", root => {
				SoundtrackManager soundtrack = root.GetComponentInChildren<SoundtrackManager>();
				AudioMixer mixer = new AudioMixer();
				// Both exposed low-pass parameters are set to 22000 on the new mixer before the
				// soundtrack manager is given it.
				mixer.SetFloat("LowPassMusic", 22000);
				mixer.SetFloat("LowPassSfx", 22000);
				Set(soundtrack, "audioMixer", mixer);
				Set(soundtrack, "musicPackage", AudioPack(Tracks.Music, Songs));
				Set(soundtrack, "uiPackage", AudioPack(Tracks.UI, "consoleOpen", "enable", "disable", "upgrade", "endWorld"));
				Set(soundtrack, "dialogPackage", AudioPack(Tracks.Sfx, "deflectorAi"));
				Set(soundtrack, "idsPlaying", new List<int>());
				Set(root.GetComponentInChildren<GameAnalytics>(), "analyticsEnabled", true);
				Fill(root.GetComponentInChildren<DevKeys>());
			});
			AddPart("Start", root => {
				// The tree and the pumpkins are shown in their own season, while the banner passes
				// Any with hide set.
				HolidayProp(root, "ChristmasTree", HolidaySeason.Christmas, false);
				HolidayProp(root, "HalloweenPumpkins", HolidaySeason.Halloween, false);
				HolidayProp(root, "Banner", HolidaySeason.Any, true);
			});
			AddPart("Run", root => {
				// The true argument also searches inactive children, so the camera here and the UI
				// manager below are found even when their objects start disabled.
				LevelCamera level = root.GetComponentInChildren<LevelCamera>(true);
				Set(level, "smoothness", 5f);
				level.GetComponentInChildren<Camera>().gameObject.AddComponent<CameraResolution>();
				// The free camera is a child of the level camera with its own Camera; it is left
				// inactive, and its FreeCam component is what the level camera holds.
				GameObject freeCam = Child(level.gameObject, "FreeCam", typeof(Camera), typeof(FreeCam));
				freeCam.SetActive(false);
				level.freeCam = freeCam.GetComponent<FreeCam>();
				GameObject ui = root.GetComponentInChildren<UIManager>(true).gameObject;
				Child(ui, "FPSDisplay", typeof(FPSDisplay));
				Child(ui, "DPSDisplay", typeof(RectTransform), typeof(DPSDisplay));
			});
			RegisterScene(Scene.Cutscenes, () => {
				GameObject root = new GameObject("Cutscenes");
				GameObject message = Child(root, "DisplayMessage");
				MMFeedbacks feedback = message.AddComponent<MMFeedbacks>();
				MMFeedbackTMPTextReveal reveal = message.AddComponent<MMFeedbackTMPTextReveal>();
				reveal.TargetTMPText = Child(message, "MessageText").AddComponent<TMPro.TextMeshProUGUI>();
				CutscenesManager cutscenes = root.AddComponent<CutscenesManager>();
				// The Animator goes on before CutsceneClips, whose Awake reads it with
				// GetComponent as soon as the component is added to this active object.
				Set(cutscenes, "anim", root.AddComponent<Animator>());
				root.AddComponent<CutsceneClips>();
				// There is no start menu in this scene, so the credits get null for it.
				Set(cutscenes, "credits", CreditsScreen(root, null));
				Set(cutscenes, "green", new Material((Shader)null));
				Set(cutscenes, "displayMessageFeedback", feedback);
				Set(cutscenes, "textRevealMessage", reveal);
				Fill(cutscenes);
				BuildParts("Cutscenes", root);
			});
		}

		// A prop shown (or hidden, when hide is set) in its holiday season.
		static void HolidayProp (GameObject parent, string name, HolidaySeason season, bool hide) {
			HolidayProp prop = Child(parent, name).AddComponent<HolidayProp>();
			Set(prop, "holidaySeason", season);
			// interaction is a private enum field; Enum.ToObject converts 1 (hide) or 0 into that
			// field's own enum type, so the type need not be named here.
			FieldInfo interaction = typeof(HolidayProp).GetField("interaction", BindingFlags.Instance | BindingFlags.NonPublic);
			interaction.SetValue(prop, System.Enum.ToObject(interaction.FieldType, hide ? 1 : 0));
		}

		// An audio package with one clip per named sound, the clip named as its sound.
		public static AudioPackage AudioPack (Tracks track, params string[] names) {
			AudioPackage pack = ScriptableObject.CreateInstance<AudioPackage>();
			pack.trackType = track;
			pack.sounds = new List<SoundGroup>();
			foreach (string name in names) {
				// Each clip is mono at 44100 samples per second and 44100 * 60 samples long, one
				// minute of audio; the last argument false means it is not streamed.
				pack.sounds.Add(new SoundGroup { name = name, sounds = new List<Sound> { new Sound { clip = AudioClip.Create(name, 44100 * 60, 1, 44100, false) } } });
			}
			return pack;
		}

		// The credits screen: slides faded in turn, the third one rolling up the screen.
		public static Credits CreditsScreen (GameObject parent, StartMenu startMenu) {
			GameObject screen = Child(parent, "Credits", typeof(RectTransform), typeof(CanvasGroup));
			Credits credits = screen.AddComponent<Credits>();
			var slides = new List<CanvasGroup>();
			// Four slides, Slide0 to Slide3, each a RectTransform with a CanvasGroup, and all of
			// them start at alpha 0.
			for (int i = 0; i < 4; i++) slides.Add(Child(screen, "Slide" + i, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>());
			foreach (CanvasGroup slide in slides) slide.alpha = 0;
			Set(credits, "creditsSlides", slides);
			Set(credits, "backgrounds", new List<GameObject> { Child(screen, "Background") });
			Set(credits, "startMenu", startMenu);
			Fill(credits);
			return credits;
		}

		// The survival leaderboards screen: rows of the weekly, monthly and historic boards.
		public static LeaderboardsUIScreen LeaderboardsScreen (GameObject parent) {
			GameObject screen = Child(parent, "Leaderboards", typeof(RectTransform), typeof(CanvasGroup));
			LeaderboardsUIScreen leaderboards = screen.AddComponent<LeaderboardsUIScreen>();
			var roots = new List<Transform>();
			var loading = new List<GameObject>();
			// Both lists are filled in the same order, so index 0, 1 and 2 pair each board root
			// with its loading object: Weekly, Monthly, Historic.
			foreach (string board in new[] { "Weekly", "Monthly", "Historic" }) {
				roots.Add(Child(screen, board, typeof(RectTransform)).transform);
				loading.Add(Child(screen, board + "Loading"));
			}
			Set(leaderboards, "leaderboardRoots", roots);
			Set(leaderboards, "loadingIcons", loading);
			// The row prefab is a GameObject with a LeaderboardUser added; the field takes that
			// component, not the GameObject.
			Set(leaderboards, "leaderboardUserPrefab", EngineHost.Prefab("LeaderboardUser", go => Add<LeaderboardUser>(go)).GetComponent<LeaderboardUser>());
			Fill(leaderboards);
			return leaderboards;
		}
	}

	// The cutscenes' clips (Initial, Tutorial, End) as the Animator plays them: each raises its DisplayMessage event when
	// the console lights up, half a second in.
	public class CutsceneClips : MonoBehaviour {
		/// <summary>
		/// Delay in seconds from a clip starting to its DisplayMessage.
		/// </summary>
		const float EventTime = 0.5f;
		Animator anim;
		/// <summary>
		/// The Animator's Plays count as last seen; it starts at 0.
		/// </summary>
		int plays;

		void Awake () => anim = GetComponent<Animator>();

		/// <summary>
		/// A change in Plays marks a new clip: the count is recorded, any pending call is cancelled
		/// and one is scheduled EventTime later, so a clip restarted within half a second raises a
		/// single DisplayMessage, 0.5 s after the latest start.
		/// </summary>
		void LateUpdate () {
			if (anim.Plays == plays) return;
			plays = anim.Plays;
			CancelInvoke();
			Invoke(nameof(DisplayMessage), EventTime);
		}

		/// <summary>
		/// The manager is looked up on each call; the Cutscenes scene puts it on this same root
		/// object.
		/// </summary>
		void DisplayMessage () => GetComponent<CutscenesManager>().DisplayMessage();
	}
}
