// The start: does Unity's part and no more — registers the Menu, Tutorial and Game scenes (built in
// code from the game's real classes), runs the player loop at 60 frames a second on a script of input
// read from a file or standard input, and prints what the screen shows when the script says `show`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private const string Usage = "usage: Host [--scene Menu|Tutorial|Game] [--seed N] [script.txt | -]";

    /// <summary>
    /// Returns 2 for any argument it cannot place or for an unknown scene, and 0 once the script
    /// has been read to its end. Lines the runner rejects do not change the exit code; they only go
    /// to the error stream. A typical call is "--scene Game --seed 7 play.txt".
    /// </summary>
    public static int Main(string[] args)
    {
        string scene = "Menu";
        int? seed = null;
        string file = null;
        // Each flag takes the next argument as its value by moving i past it. "--scene" as the
        // last argument, or "--seed" followed by a non-integer, falls through to the usage error,
        // because the flag itself starts with "--". A second script name also ends in the usage
        // error.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--scene" && i + 1 < args.Length)
            {
                // The name is taken as typed here and checked only after the whole loop.
                scene = args[++i];
            }
            else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int value))
            {
                seed = value;
                // Skips the number just parsed so it is not taken as the script name.
                i++;
            }
            else if (file == null && (args[i] == "-" || !args[i].StartsWith("--")))
            {
                // The first argument that is "-" or not a flag becomes the script.
                file = args[i];
            }
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }
        // The match is exact and case-sensitive, so "menu" is refused.
        if (!Runner.Scenes.Contains(scene))
        {
            Console.Error.WriteLine($"unknown scene {scene}; {Usage}");
            return 2;
        }
        // With no script, or "-", commands come from standard input. A path that cannot be opened
        // throws from File.OpenText before any scene is started.
        TextReader input = file == null || file == "-" ? Console.In : File.OpenText(file);
        var runner = new Runner(Console.Out, Console.Error);
        // Start must come before Run: it resets the loop, loads the scene and runs its first
        // frame, so the script acts on a scene that already exists.
        runner.Start(scene, seed);
        runner.Run(ReadLines(input));
        return 0;
    }

    /// <summary>
    /// Lazy, so each line is read only when Run asks for the next one. Commands typed on standard
    /// input therefore run one at a time, as they arrive.
    /// </summary>
    private static IEnumerable<string> ReadLines(TextReader reader)
    {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            yield return line;
        }
    }
}

/// <summary>
/// Plays the game from a script, one command a line: screen W H, wait SECONDS, press KEY,
/// release KEY, hold KEY SECONDS (keys: space, escape, mouse, touch), click NAME, set NAME VALUE,
/// show. Every command but wait and show runs one frame after it, so its effect lands.
/// </summary>
public sealed class Runner
{
    /// <summary>
    /// Turns script seconds into frames: "wait 0.5" runs 30 frames.
    /// </summary>
    public const int FramesPerSecond = 60;
    /// <summary>
    /// The names Main accepts, and the same names RegisterScenes gives to SceneManager.
    /// </summary>
    public static readonly string[] Scenes = { "Menu", "Tutorial", "Game" };

    private readonly TextWriter _output;
    private readonly TextWriter _errors;
    /// <summary>
    /// Counts every line handed to Execute, blank and "#" lines included, so error numbers match
    /// the script file's lines.
    /// </summary>
    private int _line;

    public Runner(TextWriter output, TextWriter errors)
    {
        _output = output;
        _errors = errors;
    }

    /// <summary>Registers the three scenes under the names the scripts load.</summary>
    public static void RegisterScenes()
    {
        // Each lambda is run only when its scene is loaded, so nothing is built at registration
        // time.
        SceneManager.Register("Menu", () => Scene(() => MenuScene.Build()));
        SceneManager.Register("Tutorial", () => Scene(() => GameScene.Build(WorldType.Tutorial)));
        SceneManager.Register("Game", () => Scene(() => GameScene.Build(WorldType.Game)));
    }

    private static void Scene(Action build)
    {
        // Everything the builder makes exists before WorldScene.ActivateRoots is called.
        build();
        WorldScene.ActivateRoots();
    }

    /// <summary>
    /// Starts afresh on a 1920x1080 screen at the given scene and runs its first frame. The game
    /// always starts at the menu, which signs in and loads the achievements, so another first scene
    /// is reached through one frame of the menu.
    /// </summary>
    public void Start(string scene = "Menu", int? seed = null)
    {
        EngineLoop.Reset();
        RegisterScenes();
        Screen.SetSize(1920, 1080);
        // Random.InitState is called only when a seed was given; the same seed and script replay
        // the same random sequence from the menu onward.
        if (seed.HasValue)
        {
            UnityEngine.Random.InitState(seed.Value);
        }
        // The menu is always loaded first. For another first scene, one menu frame runs, then the
        // chosen scene loads. TakePlayed drains the sounds started in that menu frame, so the
        // first show lists only sounds from the chosen scene.
        SceneManager.LoadScene("Menu");
        if (scene != "Menu")
        {
            EngineLoop.RunFrame();
            SceneManager.LoadScene(scene);
            AudioSource.TakePlayed();
        }
        // Whichever scene the script starts in has run one frame before the first script line.
        EngineLoop.RunFrame();
    }

    public void Run(IEnumerable<string> lines)
    {
        foreach (var line in lines)
        {
            // Checked before each line, so once the game quits the line just read is not executed
            // and no further lines are read.
            if (Application.HasQuit)
            {
                break;
            }
            Execute(line);
        }
    }

    /// <summary>Runs one script line; a bad line is reported and skipped (returns false).</summary>
    public bool Execute(string line)
    {
        // Counted before the blank and comment test, which keeps _line equal to the script's line
        // number.
        _line++;
        string text = line.Trim();
        if (text.Length == 0 || text.StartsWith("#"))
        {
            return true;
        }
        // A null separator list splits on any whitespace, and RemoveEmptyEntries drops the empty
        // pieces, so "hold  space   0.5" gives three words. words[0] always exists because the
        // trimmed text is not empty.
        string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Only the command word is lowercased. Arguments keep their case: SetKey lowercases its
        // own, and object names for click and set must match exactly.
        string error = Command(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
        if (error != null)
        {
            _errors.WriteLine($"bad line {_line}: {text} ({error})");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null on success, or a short usage hint that Execute reports. Frames always returns
    /// null, so a command that ends by running frames counts as done.
    /// </summary>
    private string Command(string command, string[] args)
    {
        switch (command)
        {
            case "screen":
                // Both sizes must be positive integers. "screen 1080 1920" turns the screen to
                // portrait, then one frame runs.
                if (args.Length != 2 || !int.TryParse(args[0], out int w) || !int.TryParse(args[1], out int h) || w <= 0 || h <= 0)
                {
                    return "screen W H";
                }
                Screen.SetSize(w, h);
                return Frames(1);
            case "wait":
                // The frame count is rounded: "wait 0.5" gives 30 frames, while "wait 0.005" gives
                // 0.3, which rounds to 0, so no frame runs.
                return args.Length == 1 && Seconds(args[0], out float wait) ? Frames((int)Math.Round(wait * FramesPerSecond)) : "wait SECONDS";
            case "press":
            case "release":
                // A key or button stays down across later commands until a release or the end of a
                // hold.
                return args.Length == 1 && SetKey(args[0], command == "press") ? Frames(1) : "keys: space, escape, mouse, touch";
            case "hold":
                // SetKey is the last test, so a bad seconds value leaves the key untouched.
                if (args.Length != 2 || !Seconds(args[1], out float hold) || !SetKey(args[0], true))
                {
                    return "hold KEY SECONDS";
                }
                // Math.Max keeps at least one held frame: "hold space 0" is down for 1 frame.
                // "hold space 0.25" is down for 15 frames and released on the 16th.
                Frames(Math.Max(1, (int)Math.Round(hold * FramesPerSecond)));
                SetKey(args[0], false);
                return Frames(1);
            case "click":
                // Names are single words, because the line was split on whitespace.
                return args.Length == 1 ? Click(args[0]) : "click NAME";
            case "set":
                // The value is rejoined with single spaces, so "set NameField Big   Nut" enters
                // "Big Nut".
                return args.Length >= 2 ? Set(args[0], string.Join(" ", args.Skip(1))) : "set NAME VALUE";
            case "show":
                if (args.Length != 0)
                {
                    return "show takes nothing";
                }
                // No frame runs, so two shows in a row see the same frame. The second one lists no
                // sounds, because the first drained them.
                _output.Write(Show());
                _output.Flush();
                return null;
            default:
                return "unknown command";
        }
    }

    /// <summary>Runs frames, stopping early once the game has quit.</summary>
    public string Frames(int count)
    {
        // A count of 0 runs nothing. A quit during the loop stops the remaining frames.
        for (int i = 0; i < count && !Application.HasQuit; i++)
        {
            EngineLoop.RunFrame();
        }
        return null;
    }

    private static bool Seconds(string text, out float seconds)
    {
        // The invariant culture means "0.5" parses the same under any system locale. Negative
        // values are refused, and so is "NaN", because NaN >= 0 is false.
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0.0f;
    }

    private static bool SetKey(string key, bool down)
    {
        // Key names are case-insensitive. Mouse and touch each drive a single button or touch.
        switch (key.ToLowerInvariant())
        {
            case "space":
                Keyboard.current.SetKey(Key.Space, down);
                return true;
            case "escape":
                Keyboard.current.SetKey(Key.Escape, down);
                return true;
            case "mouse":
                Mouse.current.SetButton(down);
                return true;
            case "touch":
                Touchscreen.current.SetTouch(down);
                return true;
            default:
                return false;
        }
    }

    private string Click(string name)
    {
        // Find returns null when no active object has this exact name.
        var target = Find(name);
        if (target == null)
        {
            return $"no active object named {name}";
        }
        EventSystem.current.Click(target);
        return Frames(1);
    }

    /// <summary>A toggle's isOn, a dropdown's value (index or option text), an input field's text then its end of edit.</summary>
    private string Set(string name, string value)
    {
        var target = Find(name);
        if (target == null)
        {
            return $"no active object named {name}";
        }
        // Checked in order: toggle, then dropdown, then input field. An object with a Toggle is
        // always treated as a toggle.
        if (target.GetComponent<Toggle>() is Toggle toggle)
        {
            if (!TryBool(value, out bool on))
            {
                return "a toggle takes on/off";
            }
            toggle.isOn = on;
        }
        else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
        {
            // Option text is tried first, ignoring case, and an index only when no text matches.
            // With options Easy and Hard, "hard" and "1" both give 1.
            int index = dropdown.options.FindIndex(option => string.Equals(option.text, value, StringComparison.OrdinalIgnoreCase));
            // If the value is no number, TryParse fails and the condition is already true, so the
            // error is returned before the index is used.
            if (index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count))
            {
                return "a dropdown takes an option's index or text: " + string.Join(", ", dropdown.options.Select(o => o.text));
            }
            dropdown.value = index;
        }
        else if (target.GetComponent<TMP_InputField>() is TMP_InputField field)
        {
            field.EnterText(value);
        }
        else
        {
            return $"{name} is no toggle, dropdown or input field";
        }
        return Frames(1);
    }

    /// <summary>
    /// Accepts on/true/1/yes and off/false/0/no in any case; anything else is refused.
    /// </summary>
    private static bool TryBool(string text, out bool value)
    {
        switch (text.ToLowerInvariant())
        {
            case "on": case "true": case "1": case "yes":
                value = true;
                return true;
            case "off": case "false": case "0": case "no":
                value = false;
                return true;
            default:
                value = false;
                return false;
        }
    }

    /// <summary>The active object with this name, preferring one a pointer can press and that is on screen.</summary>
    private static GameObject Find(string name)
    {
        // Live<Transform> yields every active object in creation order, and names are compared
        // exactly.
        var matches = Live<Transform>().Select(t => t.gameObject).Where(go => go.name == name).ToList();
        // OrderBy and ThenBy are stable. A pressable match wins over a plain one, an on-screen
        // match over an off-screen one, and ties keep creation order. A label and a button both
        // named "Play" resolve to the button.
        return matches.OrderBy(go => go.GetComponent<Selectable>() != null ? 0 : 1).ThenBy(go => OnScreen(go) ? 0 : 1).FirstOrDefault();
    }

    /// <summary>Every live component of type T on an active object, in creation order.</summary>
    public static List<T> Live<T>() where T : Component
    {
        return UnityEngine.Object.LiveComponents<T>();
    }

    /// <summary>What the screen shows now, as text.</summary>
    public string Show()
    {
        var s = new StringBuilder();
        // The sections below are always written in this order, one after another.
        s.AppendLine($"== show: {SceneManager.CurrentSceneName} at {F(Time.time, 2)} s (frame {Time.frameCount}), screen {Screen.width}x{Screen.height}");
        ShowScenery(s);
        ShowAudio(s);
        ShowScreens(s);
        ShowTexts(s);
        ShowControls(s);
        ShowWorld(s);
        return s.ToString();
    }

    /// <summary>Camera, sky, sun, weather, ground, clouds and bloom.</summary>
    private static void ShowScenery(StringBuilder s)
    {
        // With no main camera, the camera and sky lines are left out.
        var camera = Camera.main;
        if (camera != null)
        {
            var p = camera.transform.position;
            s.AppendLine($"camera: size {F(camera.orthographicSize, 2)} at ({F(p.x, 2)}, {F(p.y, 2)}, {F(p.z, 2)})");
            s.AppendLine($"sky: {Hex(camera.backgroundColor)}");
        }
        foreach (var light in Live<Light>())
        {
            // Prints the colour temperature when the light uses one, otherwise its colour as hex.
            string kelvin = light.useColorTemperature ? $"{F(light.colorTemperature, 0)} K" : Hex(light.color);
            s.AppendLine($"sun: {kelvin}, intensity {F(light.intensity, 2)}");
        }
        // Weather is found by name: particle systems whose object name ends in "Weather" and that
        // are playing or paused.
        var weather = Live<ParticleSystem>().Where(p => p.gameObject.name.EndsWith("Weather") && (p.isPlaying || p.isPaused))
            .Select(p => p.gameObject.name + (p.isPaused ? " (paused)" : ""));
        s.AppendLine("weather: " + List(weather));
        foreach (var world in Live<World>())
        {
            var ground = world.ground.sharedMaterial;
            s.AppendLine($"ground: top {Hex(ground.GetColor(Shader.PropertyToID("_Top")))}, bottom {Hex(ground.GetColor(Shader.PropertyToID("_Bottom")))}");
        }
        // Cloud positions come from the previous frame's draw list, matched by the material name
        // "Clouds".
        s.AppendLine("clouds at x: " + List(Graphics.DrawnLastFrame.Where(d => d.MaterialName == "Clouds").Select(d => F(d.Position.x, 1))));
        foreach (var volume in Live<Volume>())
        {
            // Bloom reads as on only when the volume has a profile, the profile holds a Bloom and
            // that Bloom is active.
            bool bloom = volume.profile != null && volume.profile.TryGet(out Bloom b) && b.active;
            s.AppendLine("bloom: " + (bloom ? "on" : "off"));
        }
    }

    /// <summary>The music's sources and the sounds started since the last show.</summary>
    private static void ShowAudio(StringBuilder s)
    {
        foreach (var music in Live<Music>())
        {
            s.AppendLine("music: " + string.Join(", ", music.sources.Select(a =>
                $"{a.gameObject.name} {(a.isPlaying ? "playing" : "stopped")} at {F(a.time, 1)} s, volume {F(a.volume, 2)}")));
        }
        // TakePlayed empties the record as it reads it, so each sound appears in one show only;
        // repeats print as "Pop x3".
        s.AppendLine("sounds: " + List(Counted(AudioSource.TakePlayed().Select(p => p.Clip))));
    }

    /// <summary>The fade, the open popups, pages and panels, the HUD, the tutorial and spinners.</summary>
    private static void ShowScreens(StringBuilder s)
    {
        // Fades are found by name: any image whose object name contains "Fade".
        foreach (var fade in Live<Image>().Where(i => i.gameObject.name.Contains("Fade")))
        {
            s.AppendLine($"fade: {fade.gameObject.name} alpha {F(fade.color.a, 2)}");
        }
        // Matched by name suffix, then filtered by OnScreen, so a page slid off the canvas is not
        // listed as open.
        var open = Live<RectTransform>().Select(r => r.gameObject)
            .Where(go => (go.name.EndsWith("Popup") || go.name.EndsWith("Page") || go.name.EndsWith("Panel")) && OnScreen(go));
        s.AppendLine("open: " + List(open.Select(go => go.name)));
        foreach (var ui in Live<GameUI>())
        {
            ShowHud(s, ui);
        }
        foreach (var tutorial in Live<Tutorial>())
        {
            var image = tutorial.image.gameObject.activeInHierarchy && tutorial.image.sprite != null ? tutorial.image.sprite.name : "none";
            var arrow = tutorial.arrow.gameObject.activeInHierarchy
                ? $"{tutorial.arrow.sharedMesh.name} at ({F(tutorial.arrow.transform.position.x, 1)}, {F(tutorial.arrow.transform.position.y, 1)})"
                : "none";
            s.AppendLine($"tutorial: image {image}, arrow {arrow}");
        }
        foreach (var pedia in Live<NutopediaUI>().Where(n => OnScreen(n.gameObject)))
        {
            var image = pedia.entryImage.sprite != null ? pedia.entryImage.sprite.name : "none";
            // The selected preview is found by colour: the first active preview whose color equals
            // selected.
            var chosen = pedia.previews.First(p => p.gameObject.activeInHierarchy && p.color == pedia.selected);
            var (left, right, _, _) = Corners(Ui.Rect(chosen));
            var screen = Corners(WorldScene.Canvas);
            // Printed as the preview's centre minus the canvas's centre. A preview spanning 100 to
            // 300 on a canvas spanning 0 to 1920 gives 200 - 960 = -760.
            s.AppendLine($"nut-o-pedia: image {image}, selected {chosen.sprite.name} at x {F((left + right - screen.xMin - screen.xMax) * 0.5f, 0)}");
        }
        foreach (var spinner in Live<SpinnerUI>().Where(sp => OnScreen(sp.gameObject)))
        {
            s.AppendLine($"spinner: {spinner.gameObject.name}");
        }
    }

    /// <summary>Every visible text by its object's name; score rows one line each.</summary>
    private static void ShowTexts(StringBuilder s)
    {
        s.AppendLine("texts:");
        // Texts inside a score row are skipped here and printed once per row below.
        foreach (var text in Live<TextMeshProUGUI>().Where(t => Visible(t) && InParent<ScoreRowUI>(t) == null))
        {
            s.AppendLine($"  {text.gameObject.name}: {Quote(text.text)}{(text.fontStyle.HasFlag(FontStyles.Bold) ? " (bold)" : "")}{Pose(text.transform)}");
        }
        var rows = Live<ScoreRowUI>().Where(r => OnScreen(r.gameObject)).ToList();
        if (rows.Count > 0)
        {
            s.AppendLine("score rows:");
        }
        foreach (var row in rows)
        {
            var owner = InParent<ScoreUI>(row);
            // The highlight check uses exact colour equality with rowCurrent, and a highlighted
            // row is not also marked bold.
            string mark = owner != null && row.background.color == owner.rowCurrent ? " (highlighted)"
                : row.score.fontStyle.HasFlag(FontStyles.Bold) ? " (bold)" : "";
            s.AppendLine($"  {row.rank.text} | {row.heading.text} | {row.score.text}{mark}");
        }
    }

    /// <summary>Buttons, toggles, dropdowns and fields with their looks; the selection; tracked layout.</summary>
    private static void ShowControls(StringBuilder s)
    {
        s.AppendLine("controls:");
        // Only enabled controls that are on screen are listed.
        foreach (var control in Live<Selectable>().Where(c => c.enabled && OnScreen(c.gameObject)))
        {
            s.AppendLine($"  {control.gameObject.name}: {Describe(control)}");
        }
        var selected = EventSystem.current.currentSelectedGameObject;
        s.AppendLine("selected: " + (selected != null ? selected.name : "none"));
        var layout = Ui.LayoutLines();
        if (layout.Count > 0)
        {
            s.AppendLine("layout:");
            layout.ForEach(line => s.AppendLine("  " + line));
        }
    }

    /// <summary>Where the slingshot, critters (still when their animation is frozen), nuts, obstacles and powerups are; what was drawn last frame.</summary>
    private static void ShowWorld(StringBuilder s)
    {
        // Names lose "(Clone)". "still" needs an Animator whose speed is exactly 0; without an
        // Animator the ?. gives null, which never equals 0.
        var actors = Live<Transform>().Where(t => IsActor(t.gameObject)).Select(t =>
            $"{t.gameObject.name.Replace("(Clone)", "")} ({F(t.position.x, 1)}, {F(t.position.y, 1)})"
            + (t.GetComponent<Animator>()?.speed == 0.0f ? " still" : ""));
        s.AppendLine("world: " + List(actors));
        s.AppendLine("drawn:");
        // Combines three sources: last frame's draw calls, enabled mesh renderers that have a
        // mesh, and line renderers with points. A draw call with no mesh name is shown by its
        // material, and its instance count is shown unless it is exactly 1.
        var drawn = Graphics.DrawnLastFrame.Select(d =>
                $"{(d.MeshName.Length > 0 ? d.MeshName : d.MaterialName + " mesh")} ({d.VertexCount} vertices)" + (d.InstanceCount != 1 ? $", {d.InstanceCount} instances" : ""))
            .Concat(Live<MeshRenderer>().Where(r => r.enabled && r.GetComponent<MeshFilter>()?.sharedMesh != null).Select(r =>
            {
                var mesh = r.GetComponent<MeshFilter>().sharedMesh;
                return $"{mesh.name} ({mesh.vertexCount} vertices)";
            }))
            .Concat(Live<LineRenderer>().Where(l => l.enabled && l.positionCount > 0).Select(l =>
            {
                Vector3 a = l.GetPosition(0), b = l.GetPosition(l.positionCount - 1);
                return $"{l.gameObject.name} line ({l.positionCount} points) from ({F(a.x, 1)}, {F(a.y, 1)}) to ({F(b.x, 1)}, {F(b.y, 1)})";
            }));
        // Identical lines from any source merge into one line with a count.
        foreach (var line in Counted(drawn))
        {
            s.AppendLine("  " + line);
        }
    }

    private static void ShowHud(StringBuilder s, GameUI ui)
    {
        // Pairs each outline with the fill at the same index and keeps only hearts whose outline
        // is active.
        var hearts = ui.lifeOutline.Select((outline, i) => (outline, fill: ui.lifeFill[i]))
            .Where(h => h.outline.gameObject.activeInHierarchy)
            .Select(h => F(h.fill.fillAmount, 2) + Pose(h.outline.transform)).ToList();
        string overflow = ui.lifeOverflow.activeInHierarchy ? $" {ui.lifeCount.text}{Pose(ui.lifeOverflowTransform)}" : "";
        s.AppendLine($"hearts: [{string.Join(" ", hearts)}]{overflow}{Pose(ui.lifeTransform)}" + (OnScreen(ui.lifeTransform.gameObject) ? "" : " (off screen)"));
        // Sorted by anchored x so the queue reads left to right; each nut shows its width.
        var nuts = ui.nutImages.Where(i => i.gameObject.activeInHierarchy && i.color.a > 0.0f && i.sprite != null)
            .OrderBy(i => Ui.Rect(i).anchoredPosition.x)
            .Select(i => $"{i.sprite.name} ({F(Ui.Rect(i).sizeDelta.x, 0)})").ToList();
        // The off-screen test uses the parent of the first nut image.
        var nutPanel = ui.nutImages[0].transform.parent.gameObject;
        s.AppendLine($"nut queue: {string.Join(", ", nuts)}" + (OnScreen(nutPanel) ? "" : " (off screen)"));
        s.AppendLine("clock: " + (ui.clock.activeInHierarchy ? $"fill {F(ui.clockFill.fillAmount, 2)}" : "hidden"));
    }

    private static string Describe(Selectable control)
    {
        var parts = new List<string>();
        switch (control)
        {
            case Toggle toggle:
                parts.Add(toggle.isOn ? "on" : "off");
                break;
            case TMP_Dropdown dropdown:
                // Shows the index and its option text, or "empty" when there are no options.
                parts.Add(dropdown.options.Count > 0 ? $"{dropdown.value} {Quote(dropdown.options[dropdown.value].text)}" : "empty");
                break;
            case TMP_InputField field:
                parts.Add(Quote(field.text));
                break;
        }
        var image = control.GetComponent<Image>();
        if (image != null && image.sprite != null)
        {
            parts.Add(image.sprite.name);
        }
        for (int i = 0; i < control.transform.childCount; i++)
        {
            var icon = control.transform.GetChild(i).GetComponent<Image>();
            // Only direct children that are active themselves count, and toggles never list child
            // icons.
            if (icon != null && icon.sprite != null && icon.gameObject.activeSelf && !(control is Toggle))
            {
                parts.Add("icon " + icon.sprite.name);
            }
        }
        if (!control.interactable)
        {
            parts.Add("disabled");
        }
        if (EventSystem.current.currentSelectedGameObject == control.gameObject)
        {
            parts.Add("selected");
        }
        return string.Join(", ", parts) + Pose(control.transform);
    }

    /// <summary>An animation caught mid-way: a scale other than 1 or a turn, else nothing.</summary>
    private static string Pose(Transform transform)
    {
        var parts = new List<string>();
        // Only the x scale is read. 1.004 is ignored, while 0.98 prints "scale 0.98".
        float scale = transform.localScale.x;
        if (Math.Abs(scale - 1.0f) > 0.005f)
        {
            parts.Add($"scale {F(scale, 2)}");
        }
        float angle = transform.localEulerAngles.z;
        // localEulerAngles.z lies in 0..360, so 350 becomes -10 before the test.
        angle = angle > 180.0f ? angle - 360.0f : angle;
        if (Math.Abs(angle) > 0.05f)
        {
            parts.Add($"turned {F(angle, 1)}°");
        }
        return parts.Count > 0 ? $" ({string.Join(", ", parts)})" : "";
    }

    private static T InParent<T>(Component component) where T : Component
    {
        // The search starts at the component's own object before climbing to its parents.
        for (var t = component.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<T>() is T found)
            {
                return found;
            }
        }
        return null;
    }

    private static bool Visible(TextMeshProUGUI text)
    {
        return text.enabled && text.text.Length > 0 && text.color.a > 0.0f && OnScreen(text.gameObject);
    }

    private static bool IsActor(GameObject go)
    {
        return go.GetComponent<Critter>() != null || go.GetComponent<Flier>() != null || go.GetComponent<Jumper>() != null
            || go.GetComponent<Nut>() != null || go.GetComponent<Powerup>() != null || go.GetComponent<Obstacle>() != null
            || go.GetComponent<Slingshot>() != null;
    }

    /// <summary>
    /// False for a UI object whose rectangle, or an ancestor's, lies wholly outside the canvas (a
    /// panel slid away); objects outside any canvas count as on screen.
    /// </summary>
    private static bool OnScreen(GameObject go)
    {
        // The first walk only decides whether the object sits under the canvas at all.
        var canvas = WorldScene.Canvas;
        var ancestor = go.transform;
        while (ancestor != null && ancestor != canvas)
        {
            ancestor = ancestor.parent;
        }
        if (canvas == null || ancestor == null)
        {
            return true;
        }
        var screen = Corners(canvas);
        // Every RectTransform from the object up to the canvas must overlap the canvas. A
        // rectangle that merely touches an edge counts as off. On a canvas spanning x 0 to 1920, a
        // panel slid to 1920..3840 is off screen.
        for (var t = go.transform; t != null && t != canvas; t = t.parent)
        {
            if (t is RectTransform rect)
            {
                var r = Corners(rect);
                if (r.xMax <= screen.xMin || r.xMin >= screen.xMax || r.yMax <= screen.yMin || r.yMin >= screen.yMax)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private static (float xMin, float xMax, float yMin, float yMax) Corners(RectTransform rect)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // Taking the minimum and maximum of the four corners gives bounds that still hold when a
        // rectangle is turned.
        return (corners.Min(c => c.x), corners.Max(c => c.x), corners.Min(c => c.y), corners.Max(c => c.y));
    }

    /// <summary>Equal items grouped in first-seen order, with a count when there are several.</summary>
    private static IEnumerable<string> Counted(IEnumerable<string> items)
    {
        // GroupBy keeps groups in the order their first item appeared: ["Pop", "Hit", "Pop"] gives
        // "Pop x2", "Hit".
        return items.GroupBy(i => i).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key);
    }

    private static string List(IEnumerable<string> items)
    {
        var list = items.ToList();
        // An empty list prints "none" rather than nothing.
        return list.Count > 0 ? string.Join(", ", list) : "none";
    }

    private static string Quote(string text)
    {
        // Newlines become "\n", so a multi-line text stays on one output line.
        return "\"" + text.Replace("\n", "\\n") + "\"";
    }

    private static string Hex(Color c)
    {
        // Alpha is dropped and each channel is clamped to 0..255. Colour (1, 0.5, 0) gives 127.5
        // for green, which Math.Round takes to the even 128, so the result is #FF8000.
        int Byte(float v) => Math.Clamp((int)Math.Round(v * 255.0f), 0, 255);
        return $"#{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
    }

    private static string F(float value, int digits)
    {
        // The invariant culture always prints "." as the decimal point: F(3.14159f, 2) gives
        // "3.14".
        return value.ToString("F" + digits, CultureInfo.InvariantCulture);
    }
}
