using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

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

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
    }
}
