// Shared set-up for the tests: a fresh engine world with the example's scene builders.
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class GameHost
{
	public const float Frame = 1f / 30f;

	// A fresh world with an empty prefs folder; the scenes registered. Unless a test points it
	// elsewhere, the storage and launch-report hosts are an empty folder, so no download reaches the internet.
	public static void NewWorld()
	{
		EngineHost.UrlRewrites.TryAdd("https://s3.amazonaws.com/", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-no-storage"));
		EngineHost.UrlRewrites.TryAdd("https://services.example/", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-no-storage"));
		EngineHost.PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		EngineHost.Reset();
		Random.seed = 1; // the same generated track on every run of the tests
		// The game's Singleton<T> registry outlives the destroyed world (Unity never reloads the Game scene).
		foreach (System.Type t in typeof(Singleton<>).Assembly.GetTypes())
			if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
				((System.Collections.IDictionary)t.BaseType.GetField("instances", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
		Scenes.Register();
	}

	// Loads the boot scene as the start does and runs its first frame.
	public static void Boot()
	{
		Application.LoadLevel(Scenes.Boot);
		EngineHost.Step(Frame);
	}

	public static void Click(string name)
	{
		GameObject go = EngineHost.Find(name);
		Xunit.Assert.True(go != null, "no active object named " + name);
		EngineHost.Click(go);
		EngineHost.Step(Frame);
	}
}

// A loopback SNTP server: each request gets 48 bytes with Now as the transmit time (seconds since 1900).
// Shared by the spinner and pickup tests.
public sealed class NtpServer : System.IDisposable
{
	readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
	public readonly System.DateTime Now;
	public string Address { get { return "127.0.0.1:" + ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

	public NtpServer(System.DateTime now)
	{
		Now = now;
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		try
		{
			while (true)
			{
				IPEndPoint from = null;
				udp.Receive(ref from);
				byte[] reply = new byte[48];
				ulong s = (ulong)(Now.ToUniversalTime() - new System.DateTime(1900, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
				for (int i = 0; i < 4; i++) reply[40 + i] = (byte)(s >> (24 - 8 * i));
				udp.Send(reply, reply.Length, from);
			}
		}
		catch (SocketException) { }
		catch (System.ObjectDisposedException) { }
	}

	public void Dispose() { udp.Close(); }
}
