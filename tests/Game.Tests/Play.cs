using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the start (host/) as a person plays it: a script of commands on standard input, a fixed
/// random seed, PlayerPrefs in a folder of its own that outlasts each run, as a restart does.
/// Without a score server the game's server address points at a closed port on this machine.
/// </summary>
public sealed class Play : IDisposable
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(Play).Assembly.Location);

    public string Prefs { get; } = Directory.CreateTempSubdirectory("game-prefs-").FullName;
    public string Server { get; set; } = "http://127.0.0.1:9";

    public string Run(string script, string scene = "Menu")
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { Path.Combine(Bin, "Host.dll"), "--seed", "1", "--scene", scene, "-" })
        {
            start.ArgumentList.Add(arg);
        }
        start.Environment["UNITY_PLAYERPREFS_DIR"] = Prefs;
        start.Environment["UNITY_URL_MAP"] = "https://www.scoreboard.example=" + Server;
        using (var process = Process.Start(start))
        {
            var errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(script);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + errors.Result;
        }
    }

    /// <summary>The player's id on the score server, once a run has made it.</summary>
    public string PlayerId => "lcl." + File.ReadAllText(Path.Combine(Prefs, "analytics-user-id.txt")).Trim();

    /// <summary>What each `show` printed; a run with a bad line or an exception fails.</summary>
    public static string[] Shows(string output)
    {
        Assert.DoesNotContain("bad line", output);
        Assert.DoesNotContain("Exception", output);
        return output.Split("== show: ").Skip(1).ToArray();
    }

    /// <summary>Stores PlayerPrefs (ints and strings) before the first run, as an earlier player left them.</summary>
    public void Store(params (string Key, object Value)[] values)
    {
        var entries = values.Select(p => p.Value is int n
            ? $"\"{p.Key}\": {{\"type\": \"int\", \"value\": {n}}}"
            : $"\"{p.Key}\": {{\"type\": \"string\", \"value\": \"{p.Value}\"}}");
        File.WriteAllText(Path.Combine(Prefs, "playerprefs.json"), "{" + string.Join(", ", entries) + "}");
    }

    /// <summary>The first run's name popup answered, sharing as given.</summary>
    public string Named(string script, bool share = false, string scene = "Menu")
    {
        Run($"set NameField Tester\n{(share ? "click NameShareToggle\n" : "")}click NameOkButton\n");
        return Run(script, scene);
    }

    public void Dispose()
    {
        Directory.Delete(Prefs, true);
    }
}

/// <summary>The stand-in score server (stubs/ScoreboardServer) on a free loopback port.</summary>
public sealed class ScoreServer : IDisposable
{
    private readonly Process _process;

    public string Url { get; }

    public ScoreServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var root = Play.Bin;
        while (!File.Exists(Path.Combine(root, "Game.slnx")))
        {
            root = Path.GetDirectoryName(root);
        }
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var arg in new[] { "run", "--project", Path.Combine(root, "stubs", "ScoreboardServer"), "--", "--urls", Url })
        {
            start.ArgumentList.Add(arg);
        }
        _process = Process.Start(start);
        while (!_process.StandardOutput.ReadLine().Contains("Now listening"))
        {
        }
        _process.StandardOutput.ReadToEndAsync();
    }

    /// <summary>Records a score as another player's game would.</summary>
    public void Post(string id, string name, int score)
    {
        using (var client = new HttpClient())
        {
            var body = $"{{\"id\": \"{id}\", \"name\": \"{name}\", \"score\": {score}, \"checksum\": \"-\"}}";
            client.PostAsync(Url + "/api/v1/record", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
    }
}

/// <summary>PlayerPrefs of the tests that run the game in this process, in a folder of their own.</summary>
public sealed class TempPrefs : IDisposable
{
    private const string Variable = "UNITY_PLAYERPREFS_DIR";
    private readonly string _previous = Environment.GetEnvironmentVariable(Variable);
    private readonly string _folder = Directory.CreateTempSubdirectory("test-prefs-").FullName;

    public TempPrefs()
    {
        Environment.SetEnvironmentVariable(Variable, _folder);
        PlayerPrefs.Reload();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(Variable, _previous);
        PlayerPrefs.Reload();
        Directory.Delete(_folder, true);
    }
}
