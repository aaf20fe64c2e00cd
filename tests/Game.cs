using System;
using System.Collections.Generic;
using System.IO;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using Scene = Dorradex.Managers.Scene;

// Starts the game for a test as the example does, on a save folder of the test's own, and the host's
// part that tests share (what a player's presence and keys do).
public static class Game {
	public static void StartNew () {
		// A fresh folder under the temp path for every new game, so no test reads another test's
		// save.
		Environment.SetEnvironmentVariable("DORRADEX_DATA", Path.Combine(Path.GetTempPath(), "DorradexTests", Guid.NewGuid().ToString("N")));
		Restart();
	}

	/// <summary>
	/// The save folder is kept, so what the last game saved is loaded again.
	/// </summary>
	public static void Restart () {
		Host.Start();
		UnityEngine.Random.InitState(1); // the game seeds from the clock: each run of a test meets the same rooms and enemies
	}

	/// <summary>
	/// The Scene values are taken as the scenes' build indices.
	/// </summary>
	public static Scene Active => (Scene)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;

	// The events of a kind published from now on.
	public static List<T> Heard<T> () where T : Dorradex.Managers.Event {
		List<T> heard = new List<T>();
		Host.App.GetEventManager().Subscribe<T>(heard.Add);
		return heard;
	}

	// The player walks into an interactable's trigger (the start's contacts meet them) and presses Interact.
	public static void Interact (InteractiveObject target) {
		// RunManager.Instance is set only inside a run; otherwise the hub's player is moved.
		if (RunManager.Instance != null) RunManager.Instance.GetActivePlayer().SetPosition(target.transform.position);
		else HubManager.Instance.GetPlayer().transform.position = target.transform.position;
		// Frames run before the press, so the player is inside the trigger when Interact fires.
		Host.Frames(0.1f);
		Host.App.GetInputManager().GetInputMap("Game").FindAction("Interact").Trigger();
	}

	// A click on a node of the map, through the tree camera: the mouse moves over it, then its button goes down for a frame.
	public static void Click (TreeMapNode node) {
		Input.mousePosition = Camera.main.WorldToScreenPoint(node.transform.position);
		// One frame with the mouse over the node before the button goes down, so the hover is seen
		// first.
		EngineHost.Step();
		Input.SetKey(KeyCode.Mouse0, true);
		// The button stays down for exactly one frame.
		EngineHost.Step();
		Input.SetKey(KeyCode.Mouse0, false);
	}
}
