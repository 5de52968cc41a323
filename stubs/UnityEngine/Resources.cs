// Stand-in for the Unity engine (not Unity's code): Resources.Load reads the project's assets as
// they are, in Unity's own formats, from the copy of Assets/ beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BigGustave;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string root = Path.Combine (AppContext.BaseDirectory, "Assets");
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object> ();
		private static Dictionary<string, string> guids;

		// The engine's own assets, which a project names by fileID in Unity's built-in guid.
		private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>
		{
			{ "10752", new Shader ("Unlit/Texture", new[] { "_MainTex" }) },
		};

		// The asset at Assets/**/Resources/<path>.<extension>, the same object each time; null where there is none.
		public static Object Load (string path)
		{
			string file = Directory.Exists (root) ? Directory.EnumerateFiles (root, "*", SearchOption.AllDirectories).FirstOrDefault (f => !f.EndsWith (".meta") && f.Replace ('\\', '/').EndsWith ("/Resources/" + path + Path.GetExtension (f))) : null;
			return file == null ? null : LoadFile (file);
		}

		private static Dictionary<string, string> Guids => guids ??= Directory.EnumerateFiles (root, "*.meta", SearchOption.AllDirectories).ToDictionary (f => Regex.Match (File.ReadAllText (f), @"guid: (\w+)").Groups[1].Value, f => f[..^5]);

		private static Object Reference (string fileID, string guid) => Guids.TryGetValue (guid, out string file) ? LoadFile (file) : builtin.GetValueOrDefault (fileID);

		private static Object LoadFile (string file)
		{
			if (loaded.TryGetValue (file, out Object asset))
				return asset;
			string text = File.ReadAllText (file);
			switch (Path.GetExtension (file))
			{
				case ".shader":
					string properties = Regex.Match (text, @"Properties\s*\{(.*?)SubShader", RegexOptions.Singleline).Groups[1].Value;
					asset = new Shader (Regex.Match (text, "Shader\\s+\"([^\"]+)\"").Groups[1].Value, Regex.Matches (properties, @"^\s*(?:\[[^\]]*\]\s*)*(\w+)\s*\(", RegexOptions.Multiline).Select (m => m.Groups[1].Value).ToArray ());
					break;
				case ".png":
					Png png = Png.Open (File.ReadAllBytes (file));
					asset = new Texture2D (png.Width, png.Height);
					break;
				case ".mat":
					Match shader = Regex.Match (text, @"m_Shader: \{fileID: (-?\d+), guid: (\w+)");
					asset = new Material (Reference (shader.Groups[1].Value, shader.Groups[2].Value) as Shader);
					break;
				case ".prefab":
					asset = LoadPrefab (text);
					break;
				default:
					return null;
			}
			if (!(asset is Shader))
				asset.name = Path.GetFileNameWithoutExtension (file);
			loaded[file] = asset;
			return asset;
		}

		// An asset GameObject, not in the scene, with its MonoBehaviours found by their script's guid
		// and their fields set from the assets that the guids name.
		private static GameObject LoadPrefab (string text)
		{
			GameObject prefab = new GameObject ("", false);
			Type[] scripts = AppDomain.CurrentDomain.GetAssemblies ().Where (a => a.GetReferencedAssemblies ().Any (r => r.Name == "UnityEngine")).SelectMany (a => a.GetTypes ()).ToArray ();
			foreach (string document in text.Split ("\n--- ").Where (d => d.Contains ("\nMonoBehaviour:")))
			{
				string script = Path.GetFileNameWithoutExtension (Guids[Regex.Match (document, @"m_Script: \{fileID: -?\d+, guid: (\w+)").Groups[1].Value]);
				Type type = scripts.First (t => t.Name == script && t.IsSubclassOf (typeof (MonoBehaviour)));
				Component component = prefab.AddComponent (type);
				foreach (Match field in Regex.Matches (document, @"^\s+(\w+): \{fileID: (-?\d+), guid: (\w+)", RegexOptions.Multiline))
					type.GetField (field.Groups[1].Value)?.SetValue (component, Reference (field.Groups[2].Value, field.Groups[3].Value));
			}
			return prefab;
		}
	}
}
