// Plays the host's part (what Unity does for these scripts). It builds each scene in code (Scenes.cs),
// runs the frame loop at 60 game frames a second as fast as it can, feeds it one line of standard input per
// frame and prints each scene load, every change of a visible Text, and the Debug / stand-in service lines.
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Contains("--mobile")) Application.platform = RuntimePlatform.Android;
		var host = new Host();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			host.Run(line);
		}
		return 0;
	}
}

public class Host
{
	readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
	Vector2 lastTouch;

	public Host()
	{
		Engine.BuildScene = Scenes.Build;
		Engine.CanBuildScene = Scenes.Exists;
		UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
	}

	/// <summary>
	/// One input line: `N:` in front repeats it N frames; `#` starts a comment; a line that is only a comment
	/// runs no frame.
	/// </summary>
	public void Run(string line)
	{
		var hash = line.IndexOf('#');
		if (hash >= 0)
		{
			if (line.Substring(0, hash).Trim().Length == 0) return;
			line = line.Substring(0, hash);
		}
		var repeat = 1;
		var colon = line.IndexOf(':');
		if (colon > 0 && int.TryParse(line.Substring(0, colon).Trim(), out repeat))
		{
			line = line.Substring(colon + 1);
		}
		else repeat = 1;
		for (int i = 0; i < repeat && !Engine.QuitRequested; i++) Frame(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
	}

	void Frame(string[] words)
	{
		var keys = new List<KeyCode>();
		var touches = new List<Touch>();
		var pad = new List<InputControlType>();
		var actions = new List<Action>();
		for (int i = 0; i < words.Length; i++)
		{
			switch (words[i])
			{
				case "touch":
					var phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), words[++i], true);
					var pos = new Vector2(float.Parse(words[++i]), float.Parse(words[++i]));
					var delta = phase == TouchPhase.Began ? Vector2.zero : pos - lastTouch;
					touches.Add(new Touch { phase = phase, position = pos, deltaPosition = delta, deltaTime = 1 / 60f });
					lastTouch = pos;
					break;
				case "click": var c = words[++i]; actions.Add(() => Click(c)); break;
				case "press": var p = words[++i]; actions.Add(() => Pointer(p, true)); break;
				case "release": var r = words[++i]; actions.Add(() => Pointer(r, false)); break;
				case "pad": pad.Add((InputControlType)Enum.Parse(typeof(InputControlType), words[++i], true)); break;
				case "focus": var on = words[++i] == "on"; actions.Add(() => Engine.Send("OnApplicationFocus", on)); break;
				default: keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[i], true)); break;
			}
		}
		Input.SetKeys(keys);
		Input.SetTouches(touches);
		InputManager.SetControls(pad);
		foreach (var a in actions) a();
		Engine.Step();
		PrintTexts();
	}

	static GameObject Find(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
	}

	static void Click(string name)
	{
		var go = Find(name);
		var button = go?.GetComponent<Button>();
		var toggle = go?.GetComponent<Toggle>();
		if (button != null && button.interactable) button.onClick.Invoke();
		else if (toggle != null) toggle.isOn = !toggle.isOn;
		else Console.WriteLine("no button or toggle named " + name);
	}

	static void Pointer(string name, bool down)
	{
		var go = Find(name);
		if (go == null) return;
		foreach (var b in go.GetComponents<MonoBehaviour>())
		{
			if (down && b is IPointerDownHandler d) d.OnPointerDown(new PointerEventData(null));
			if (!down && b is IPointerUpHandler u) u.OnPointerUp(new PointerEventData(null));
		}
	}

	void PrintTexts()
	{
		foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			if (!text.enabled) continue;
			var value = text.text ?? string.Empty;
			if (shown.TryGetValue(text, out var old) && old == value) continue;
			shown[text] = value;
			if (old != null || value.Length > 0) Console.WriteLine("[" + Engine.Frame + "] " + text.gameObject.name + ": " + value.Replace("\n", " / "));
		}
	}
}
