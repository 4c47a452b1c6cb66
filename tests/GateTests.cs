/*
 * Runs a local HTTP server that hands the remote config gate whatever JSON a test sets, and checks
 * the gate. A minVersion above the app's version locks it behind the update panel with time
 * stopped. The lock is saved in PlayerPrefs and survives a launch that can't reach the server,
 * while a lower minVersion unlocks it. Bad JSON or a closed server keep the last state.
 * ConfigServer answers on a background thread, and tests swap its Json between rechecks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The config server: an HttpListener on 127.0.0.1 that answers every GET with Json.</summary>
public sealed class ConfigServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// volatile so the serving thread reads the JSON the test thread last set.
    /// </summary>
    public volatile string Json = "{}";
    public readonly string Url;

    public ConfigServer()
    {
        // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can bind
        // that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/config.json";
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                // Once Dispose closes the listener this call throws, and the catch below takes
                // that as the end of the loop and its thread.
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(Json);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
        catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
        {
        }
    }

    public void Dispose() => listener.Close();
}

public class GateTests : SceneTest
{
    private const string Lock = "{\"minVersion\":\"1.2.0\",\"message\":\"Update, please\",\"url\":\"https://get.example/new\"}";
    private readonly ConfigServer server = new ConfigServer();

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    private string SavedPrefs() => File.ReadAllText(PlayerPrefs.FileName);

    /// <summary>Serves json, clicks recheck and waits until its config is saved; true when that locks.</summary>
    private bool Recheck(string minVersion)
    {
        server.Json = "{\"minVersion\":\"" + minVersion + "\"}";
        Run("click RemoteConfigGate.ManualRecheck");
        // The fetch runs off the main thread, so the test waits for the saved minVersion, which
        // shows the answer was applied, before it reads the panel.
        Until(() => PlayerPrefs.GetString("RCG_LAST_MINVER", "") == minVersion);
        return scene.updatePanel.activeSelf;
    }

    [Fact]
    public void AHigherMinVersionLocksAcrossLaunchesUntilALowerOneUnlocks()
    {
        server.Json = Lock;
        Launch(server.Url);
        Until(() => scene.updatePanel.activeSelf);
        Assert.Equal("Update, please", scene.updateText.text);
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("\"RCG_LOCKED\":1", SavedPrefs());
        Run("click RemoteConfigGate.OpenUpdateLink");
        Assert.Contains("OpenURL: https://get.example/new", console.ToString());

        // Relaunch with the default URL, which can't be reached: the saved lock alone shows the
        // panel at once, with no waiting.
        Launch();
        Assert.True(scene.updatePanel.activeSelf);
        Assert.Equal("Update, please", scene.updateText.text);
        Assert.Equal(0, Time.timeScale);

        Launch(server.Url);
        Assert.False(Recheck("1.0.0"));
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("\"RCG_LOCKED\":0", SavedPrefs());
    }

    [Fact]
    public void BadJsonOrAnUnreachableServerChangesNothing()
    {
        server.Json = Lock;
        Launch(server.Url);
        Until(() => scene.updatePanel.activeSelf);

        server.Json = "{ not json";
        Run("click RemoteConfigGate.ManualRecheck");
        Until(() => console.ToString().Contains("Bad JSON"));
        // Closing the server makes the next fetch fail to connect.
        server.Dispose();
        Run("click RemoteConfigGate.ManualRecheck");
        Until(() => console.ToString().Contains("Config fetch failed"));

        Assert.True(scene.updatePanel.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("\"RCG_LOCKED\":1", SavedPrefs());
    }

    [Fact]
    public void VersionRules()
    {
        Launch(server.Url);
        Assert.True(Recheck("2abc"));
        Assert.False(Recheck("1.0.1-beta"));
        Assert.True(Recheck("1.0.1.1"));
        Assert.False(Recheck("1.0.1.0"));
        Assert.True(Recheck("1.0.10"));
    }
}
