using System;
using System.IO;
using DorradexExample;

// Starts the game for a test as the example does, on a save folder of the test's own.
public static class Game {
	public static void StartNew () {
		Environment.SetEnvironmentVariable("DORRADEX_DATA", Path.Combine(Path.GetTempPath(), "DorradexTests", Guid.NewGuid().ToString("N")));
		Host.Start();
	}

	public static void Restart () => Host.Start();
}
