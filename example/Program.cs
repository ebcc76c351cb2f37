// The engine player's part, and no more: it creates the preload scene's object holding Preloader
// and runs frames of game time. The stand-ins read their settings from the environment (README).
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
		const float step = 0.1f;

		new GameObject("Preloader").AddComponent<Preloader>();
		for (float time = 0f; time < seconds; time += step)
		{
			EnginePlayer.RunFrame(step);
		}
	}
}
