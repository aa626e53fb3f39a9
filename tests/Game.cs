using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the host program (example/) as a user would: a fresh process fed input lines, with its own save folder.
/// </summary>
public class Game
{
	public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "rungame-" + Guid.NewGuid().ToString("N"));
	public string Output = string.Empty;

	public Game()
	{
		Directory.CreateDirectory(SaveDir);
	}

	public Game Play(string input, bool mobile = false)
	{
		var dll = Path.Combine(AppContext.BaseDirectory, "Example.dll");
		var info = new ProcessStartInfo("dotnet", "\"" + dll + "\"" + (mobile ? " --mobile" : ""))
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
			WorkingDirectory = SaveDir,
		};
		info.Environment["PERSISTENT_DATA_PATH"] = SaveDir;
		using (var p = Process.Start(info))
		{
			var read = p.StandardOutput.ReadToEndAsync();
			p.StandardInput.Write(input);
			p.StandardInput.Close();
			Assert.True(p.WaitForExit(120000), "the game did not end");
			Output = read.Result;
		}
		return this;
	}

	public string Save(string file)
	{
		var path = Path.Combine(SaveDir, file);
		return File.Exists(path) ? (file == "savegame.json" ? File.ReadAllText(path, System.Text.Encoding.Unicode) : File.ReadAllText(path)) : string.Empty;
	}

	/// <summary>The last value printed for a Text object of that name, or null.</summary>
	public string Last(string name)
	{
		var prefix = "] " + name + ": ";
		var line = Output.Split('\n').LastOrDefault(l => l.Contains(prefix));
		return line?.Substring(line.IndexOf(prefix) + prefix.Length).TrimEnd('\r');
	}
}

/// <summary>
/// The game in this process, for the rule tests: a fresh engine, save folder and game statics, put back on Dispose.
/// </summary>
public sealed class InProcess : IDisposable
{
	public Player P;

	public InProcess(string saveDir = null, bool mobile = false)
	{
		Fresh(saveDir ?? Directory.CreateTempSubdirectory().FullName);
		if (mobile) Application.platform = RuntimePlatform.Android;
		Engine.BuildScene = Scenes.Build;
		Engine.CanBuildScene = Scenes.Exists;
	}

	/// <summary>Builds and starts a level scene (a Minigun level).</summary>
	public InProcess Level(string name)
	{
		SceneManager.LoadScene(name);
		Engine.Step();
		P = Player.Get();
		return this;
	}

	/// <summary>Writes a save into dir through the game's own code.</summary>
	public static void WithSave(string dir, Action write)
	{
		using (new InProcess(dir)) write();
	}

	static void Fresh(string dir)
	{
		Engine.Reset();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		typeof(GameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Application.platform = RuntimePlatform.LinuxPlayer;
		Player.CurrentGun = "Minigun";
		Player.Paused = Player.pauseRequest = false;
		MenuCam.Mode = GameMode.Basic;
		MenuCam.Playing = false;
		Talky.Talkies = null;
	}

	public void Run(int frames, params KeyCode[] keys)
	{
		for (int i = 0; i < frames; i++) Step(keys);
	}

	public void While(Func<bool> going, params KeyCode[] keys)
	{
		for (int i = 0; i < 1000 && going(); i++) Step(keys);
	}

	public void RunTo(float x)
	{
		While(() => P.transform.position.x < x);
	}

	static void Step(KeyCode[] keys)
	{
		Input.SetKeys(keys);
		Engine.Step();
	}

	public void Dispose()
	{
		Fresh(null);
	}
}
