using System.Collections.Generic;
using System.Threading;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using Xunit;
using Scene = Dorradex.Managers.Scene;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests {
	[Fact]
	public void BootFindsManagersAndLogoLoadsStartAfterThreeSeconds () {
		Host.Start();
		AppController app = Host.App;
		Assert.NotNull(app.GetProgressionManager());
		Assert.NotNull(app.GetEventManager());
		Assert.NotNull(app.GetStatsManager());
		var seen = new List<string>();
		int thread = Thread.CurrentThread.ManagedThreadId;
		// Records the scene and whether the handler ran on the test's own thread.
		app.GetEventManager().Subscribe<OnSceneStartedUnloading>(e => seen.Add("unloading " + (int)e.SceneUnloaded + (Thread.CurrentThread.ManagedThreadId == thread)));
		app.GetEventManager().Subscribe<OnSceneUnloaded>(e => seen.Add("unloaded " + (int)e.SceneUnloaded));
		app.GetEventManager().Subscribe<OnSceneLoaded>(e => seen.Add("loaded " + (int)e.SceneLoaded));

		// At 2.5 s the logo must still be active; by 4.5 s the start scene must be.
		Host.Frames(2.5f);
		Assert.Equal(Scene.Logo, (Scene)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Host.Frames(2f);

		Assert.Equal(Scene.Start, (Scene)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		// The logo's unloading comes before its unloaded, and both come before the start scene's
		// loaded, all on one thread.
		Assert.Equal(new[] { $"unloading {(int)Scene.Logo}True", $"unloaded {(int)Scene.Logo}", $"loaded {(int)Scene.Start}" }, seen);
		Assert.NotNull(Object.FindObjectOfType<StartMenu>());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void EventBusHandlesOnALaterFrameAndUnsubscribeStopsIt () {
		Host.Start();
		EventManager bus = Host.App.GetEventManager();
		var frames = new List<int>();
		EventHandler<OnWorldSelected> handler = e => frames.Add(Time.frameCount);
		bus.Subscribe(handler);

		// Publish defers: the handler runs on the next frame, not during the call.
		int published = Time.frameCount;
		bus.Publish(new OnWorldSelected(World.Blood));
		Assert.Empty(frames);
		EngineHost.Step();
		Assert.Equal(new[] { published + 1 }, frames);

		bus.Unsubscribe(handler);
		bus.Publish(new OnWorldSelected(World.Blood));
		// After Unsubscribe, a publish is not handled even 0.1 s later.
		Host.Frames(0.1f);
		Assert.Single(frames);
	}
}
