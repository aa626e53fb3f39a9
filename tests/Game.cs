using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start (example/) as a user would: a fresh process fed input lines, with its own save folder.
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
