/*
 * Sets up a scene the way a game script would and steps through UV Paint's calls, printing after
 * each call which texture each cube's first material shows. Main builds a parent object with two
 * child cubes, gives each its own texture, and calls painting, saving, restoring and fixing in a
 * fixed order. Show reads the static cubes array that Main fills before the first call. At the
 * end, the PNG files in the output folder are listed.
 */
using System;
using System.IO;
using UnityEngine;
using evteRio;

// Does the host's part, as a game's script in Unity would: builds a scene and calls UV Paint.
class Example
{
	static GameObject[] cubes;

	static void Main (string[] args)
	{
		// The first argument names the output folder, or "painted" when there is none;
		// CreateDirectory also succeeds when the folder already exists.
		string folder = args.Length > 0 ? args[0] : "painted";
		Directory.CreateDirectory (folder);

		GameObject wall = new GameObject ("Wall");
		cubes = new[] { GameObject.CreatePrimitive (PrimitiveType.Cube), GameObject.CreatePrimitive (PrimitiveType.Cube) };
		for (int i = 0; i < cubes.Length; i++)
		{
			cubes[i].name = i == 0 ? "UnderSpot" : "Beside";
			cubes[i].transform.parent = wall.transform;
			cubes[i].transform.position = new Vector3 (i * 3, 0, 0);
			// Reading material gives each cube its own material copy, so each cube holds a
			// separate 256x256 texture, both named Bricks.
			cubes[i].GetComponent<Renderer> ().material.mainTexture = new Texture2D (256, 256) { name = "Bricks" };
		}
		Texture2D decal = new Texture2D (64, 64) { name = "Splash" };
		// The spot shares x 0 with the first cube, while the second cube sits 3 units away along
		// x.
		Vector3 spot = new Vector3 (0, 0, -.5f);
		Renderer painted = cubes[0].GetComponent<Renderer> ();

		UVPaint.Create (wall, spot, Quaternion.identity, decal, UVPaint.DecalSize (1.5f), UVPaint.DecalColor (new Color (1, 0, 0)), UVPaint.AngleInDegrees (30));
		Show ("Create");
		UVPaint.SaveStateForRestore (wall);
		Show ("SaveStateForRestore");
		UVPaint.Create (wall, spot, Quaternion.identity, decal, UVPaint.NormalizedAlpha (.5f));
		Show ("Create");
		UVPaint.Restore (wall, spot, Quaternion.identity, decal);
		Show ("Restore");
		UVPaint.FullRestore (wall);
		Show ("FullRestore");
		UVPaint.FIX (painted);
		Show ("FIX");
		UVPaint.FIX (painted, folder);
		Show ("FIX to " + folder);
		UVPaint.Create (wall, spot, Quaternion.identity, decal);
		Show ("Create");
		// SendMessage calls OnApplicationPause by name on every FixRenDec found in the scene.
		foreach (FixRenDec fix in UnityEngine.Object.FindObjectsOfType (typeof (FixRenDec)))
			fix.gameObject.SendMessage ("OnApplicationPause");
		Show ("OnApplicationPause");

		// Every PNG in the folder is listed, including any that were there before this run.
		foreach (string file in Directory.GetFiles (folder, "*.png"))
			Console.WriteLine ("written: " + file);
	}

	static void Show (string call)
	{
		Console.WriteLine (call);
		foreach (GameObject cube in cubes)
		{
			// Reading sharedMaterials rather than material keeps the printout from giving a
			// renderer new material copies.
			Texture texture = cube.GetComponent<Renderer> ().sharedMaterials[0].mainTexture;
			Console.WriteLine ($"\t{cube.name}: {texture.GetType ().Name} \"{texture.name}\" {texture.width}x{texture.height}");
		}
	}
}
