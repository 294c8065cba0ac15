/*
 * Network time for the daily rewards and free spins, so that moving the device clock earns
 * nothing. The device clock is not network time: the time is known only from an SNTP answer of
 * ntpServer ("host" or "host:port"), which the host names (GAME_NTP_SERVER; none by default, so no
 * run reaches the internet). A good answer then runs on with Time.realtimeSinceStartup; until one
 * comes GetNtpTime returns DateTime.MinValue ("unknown", as the callers expect) and a failed query
 * is tried again after a minute. The time is local, as the callers store and parse it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class FetchTime
{
	const float RetryAfter = 60f;
	public static string ntpServer = Environment.GetEnvironmentVariable("GAME_NTP_SERVER");

	static FetchTime instance;

	DateTime ntpTime = DateTime.MinValue;
	float fetchedAt;
	string askedServer;
	float lastTry;

	public static FetchTime GetInstance()
	{
		if (instance == null)
		{
			instance = new FetchTime();
		}
		return instance;
	}

	public DateTime GetNtpTime()
	{
		float now = Time.realtimeSinceStartup;
		// A new server, or a clock that went back (a new session of the engine), starts over.
		if (askedServer != ntpServer || now < fetchedAt || now < lastTry)
		{
			askedServer = ntpServer;
			ntpTime = DateTime.MinValue;
			lastTry = -RetryAfter;
		}
		if (ntpTime == DateTime.MinValue && !string.IsNullOrEmpty(ntpServer) && now - lastTry >= RetryAfter)
		{
			lastTry = now;
			fetchedAt = now;
			ntpTime = Query(ntpServer);
		}
		return ntpTime == DateTime.MinValue ? ntpTime : ntpTime.AddSeconds(now - fetchedAt);
	}

	static DateTime Query(string server)
	{
		try
		{
			string host = server;
			int port = 123;
			int colon = server.LastIndexOf(':');
			if (colon > 0)
			{
				host = server.Substring(0, colon);
				port = int.Parse(server.Substring(colon + 1));
			}
			byte[] data = new byte[48];
			data[0] = 0x1B;	// version 3, client
			using (UdpClient udp = new UdpClient())
			{
				udp.Client.ReceiveTimeout = 2000;
				udp.Connect(host, port);
				udp.Send(data, data.Length);
				IPEndPoint from = null;
				data = udp.Receive(ref from);
			}
			// Transmit time: seconds and fraction since 1900 (UTC), big-endian, at byte 40.
			ulong seconds = (ulong)data[40] << 24 | (ulong)data[41] << 16 | (ulong)data[42] << 8 | data[43];
			ulong fraction = (ulong)data[44] << 24 | (ulong)data[45] << 16 | (ulong)data[46] << 8 | data[47];
			if (seconds == 0)
			{
				return DateTime.MinValue;
			}
			DateTime utc = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).AddTicks((long)(fraction * 10000000UL >> 32));
			return utc.ToLocalTime();
		}
		catch (Exception e)
		{
			UtilScript.Log("NTP query to " + server + " failed: " + e.Message);
			return DateTime.MinValue;
		}
	}
}
