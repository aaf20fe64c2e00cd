// Starts Dorradex: boots the game as Unity would and runs its frames, printing the scenes and events.
using System;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using UnityEngine;

namespace DorradexExample {
	public static class Program {
		/// <summary>
		/// Event printers are attached right after start and before any Frames call, so events
		/// raised during those later frames are printed as they happen.
		/// </summary>
		public static void Main () {
			Host.Start();
			PrintEvents();
			// Casts the active scene's build index to the Scene enum, so the scene's name is
			// printed rather than its number.
			Console.WriteLine($"Booted: AppController in scene {(Dorradex.Managers.Scene)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex}");
			Host.Frames(4f);
			Console.WriteLine($"Start menu: {UnityEngine.Object.FindObjectOfType<StartMenu>() != null}. Clicking Play.");
			Host.Click(UnityEngine.Object.FindObjectOfType<StartMenu>(), "PlayButton");
			Host.Frames(21.5f);
			// RunManager.Instance can be null when no run began; player then stays null and "No
			// run started" is printed instead of calling into it.
			PlayerBehaviour player = RunManager.Instance != null ? RunManager.Instance.GetActivePlayer() : null;
			Console.WriteLine(player != null ? $"In a run as {player.GetCharacterType()} ({player.GetCurrentHealth()} HP)" : "No run started");
			Console.WriteLine($"FPS display: {GUI.LastLabel}");
			Console.WriteLine($"{EngineHost.Exceptions.Count} exceptions");
		}

		// Subscribes a printer to every game event, so what happens is shown.
		static void PrintEvents () {
			// Subscribe is generic and the event types are only found at runtime, so reflection
			// closes it and Print over each type in turn.
			MethodInfo subscribe = typeof(EventManager).GetMethod(nameof(EventManager.Subscribe));
			MethodInfo print = typeof(Program).GetMethod(nameof(Print), BindingFlags.NonPublic | BindingFlags.Static);
			// Only concrete subclasses of Event in AppController's assembly get a printer;
			// abstract bases are skipped.
			foreach (Type t in typeof(AppController).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Dorradex.Managers.Event)) && !t.IsAbstract)) {
				// Builds an EventHandler<T> bound to Print<T> for the same T, matching what
				// Subscribe<T> expects.
				Delegate handler = Delegate.CreateDelegate(typeof(Dorradex.Managers.EventHandler<>).MakeGenericType(t), print.MakeGenericMethod(t));
				subscribe.MakeGenericMethod(t).Invoke(Host.App.GetEventManager(), new object[] { handler });
			}
		}

		static void Print<T> (T e) where T : Dorradex.Managers.Event {
			// Joins the event's public fields as name=value pairs; fields a=1 and b=2 give "a=1,
			// b=2".
			string detail = string.Join(", ", typeof(T).GetFields().Select(f => $"{f.Name}={f.GetValue(e)}"));
			// Prefixes game time to two decimals, e.g. "[3.50s] OnSomething a=1, b=2".
			Console.WriteLine($"[{Time.time:0.00}s] {typeof(T).Name} {detail}");
		}
	}
}
