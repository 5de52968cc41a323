/*
 * Exercises UVPaint through the engine stubs: each test builds cubes under its own wall, paints,
 * restores or bakes them, and checks the textures left on their materials. Nothing is drawn, so
 * results are told apart by texture type, name, size and identity. The implicit bool of a texture
 * turns false once it is destroyed. Objects from earlier tests stay in the static scene list, so
 * each test aims its calls at its own wall or its own renderers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;
using UnityEngine;
using evteRio;
using Xunit;

// UVPaint and the engine keep static state: one test at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class UVPaintTests
{
	// The spot lies on the front face of a cube at the origin and looks along +z into it.
	static readonly Vector3 Spot = new Vector3 (0, 0, -.5f);
	/// <summary>
	/// A 64 by 64 decal that holds no pixels in the stub; only its presence and size reach UVPaint.
	/// </summary>
	static readonly Texture2D Decal = new Texture2D (64, 64);
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets a new wall.
	/// </summary>
	readonly GameObject wall = new GameObject ("Wall");

	/// <summary>
	/// A unit cube under the wall at x, with the given number of separate material copies. Each
	/// copy holds a 128 by 64 texture named Bricks0, Bricks1 and so on, so an untouched texture can
	/// be told from a painted one by its name.
	/// </summary>
	Renderer Cube (float x, int materials = 1)
	{
		GameObject cube = GameObject.CreatePrimitive (PrimitiveType.Cube);
		cube.name = "Cube" + x;
		cube.transform.parent = wall.transform;
		cube.transform.position = new Vector3 (x, 0, 0);
		Renderer renderer = cube.GetComponent<Renderer> ();
		// The copies keep the static default material, which every primitive shares, free of this
		// test's textures.
		renderer.sharedMaterials = Enumerable.Range (0, materials).Select (i => new Material (renderer.sharedMaterials[0])).ToArray ();
		for (int i = 0; i < materials; i++)
			renderer.sharedMaterials[i].mainTexture = new Texture2D (128, 64) { name = "Bricks" + i };
		return renderer;
	}

	/// <summary>
	/// Reads sharedMaterials, not materials, because the materials getter would swap in fresh
	/// copies.
	/// </summary>
	static Texture MainTexture (Renderer renderer, int i = 0) => renderer.sharedMaterials[i].mainTexture;

	/// <summary>
	/// The original that the renderer's RestoreContainer keeps for material i under _MainTex; this
	/// throws where no container was added.
	/// </summary>
	static Texture Saved (Renderer renderer, int i = 0) => renderer.GetComponent<RestoreContainer> ().Texture_by_Property[i]["_MainTex"];

	/// <summary>
	/// With the identity rotation the decal looks along +z into the front face at Spot.
	/// </summary>
	static void Paint (GameObject target, params UVPaint_Options[] options) => UVPaint.Create (target, Spot, Quaternion.identity, Decal, options);

	/// <summary>
	/// Reads UVPaint's private static WorkMaterial by reflection to see the colour the options left
	/// on it.
	/// </summary>
	static Color DecalColor => ((Material)typeof (UVPaint).GetField ("WorkMaterial", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null)).color;

	[Fact]
	public void CreateReplacesTheTextureWithARenderTextureAndKeepsTheOriginal ()
	{
		Renderer cube = Cube (0);
		Texture original = MainTexture (cube);
		Paint (wall);
		RenderTexture painted = Assert.IsType<RenderTexture> (MainTexture (cube));
		// The render texture takes the 128 by 64 size of the texture it replaces.
		Assert.Equal (("TotalRen", 128, 64), (painted.name, painted.width, painted.height));
		Assert.Same (original, Saved (cube));
		Assert.True (original);
		// A second paint is expected to destroy the first render texture while the kept original
		// stays alive.
		Paint (wall);
		Assert.False (painted);
	}

	[Fact]
	public void CreateLeavesRenderersOutsideTheSpotOrWithIgnoreUVPaintAlone ()
	{
		// The cube at x = 3 lies clear of the spot. The cube at the origin is excluded only by its
		// IgnoreUVPaint component.
		Renderer beside = Cube (3), ignored = Cube (0);
		ignored.gameObject.AddComponent<IgnoreUVPaint> ();
		Paint (wall);
		Assert.Equal ("Bricks0", MainTexture (beside).name);
		Assert.Equal ("Bricks0", MainTexture (ignored).name);
		Assert.Null (beside.GetComponent<RestoreContainer> ());
	}

	[Fact]
	public void CreatePaintsEachOfSeveralMaterialsAndKeepsEachOriginal ()
	{
		Renderer cube = Cube (0, 2);
		Texture[] originals = { MainTexture (cube, 0), MainTexture (cube, 1) };
		Paint (wall);
		for (int i = 0; i < 2; i++)
		{
			Assert.Equal ("TotalRen", MainTexture (cube, i).name);
			Assert.Same (originals[i], Saved (cube, i));
			Assert.True (originals[i]);
		}
	}

	[Fact]
	public void CreateOnAPropertyTheShaderLacksPaintsNothing ()
	{
		// The default material's shader lists only _Color and _MainTex, so HasProperty gives false
		// for _BumpMap.
		Renderer cube = Cube (0);
		Paint (wall, UVPaint.ShaderPropertyName ("_BumpMap"));
		Assert.Equal ("Bricks0", MainTexture (cube).name);
		Assert.Null (cube.sharedMaterials[0].GetTexture ("_BumpMap"));
	}

	[Fact]
	public void EditAsSharedMaterialPaintsTheMaterialThatOtherRenderersShare ()
	{
		Renderer cube = Cube (0), beside = Cube (3);
		beside.sharedMaterials = cube.sharedMaterials;
		Paint (wall);
		// By default the renderer that shares the array still shows Bricks0, so what got painted
		// was not the shared material.
		Assert.Equal ("Bricks0", MainTexture (beside).name);

		// The first paint changed cube's materials, so beside is handed the same array again
		// before the shared paint.
		beside.sharedMaterials = cube.sharedMaterials;
		Paint (wall, UVPaint.EditAsSharedMaterial (true));
		Assert.Same (MainTexture (cube), MainTexture (beside));
		Assert.Equal ("TotalRen", MainTexture (beside).name);
	}

	[Fact]
	public void OptionsGoBackToTheirDefaultsAfterACall ()
	{
		Renderer cube = Cube (0), beside = Cube (2);
		UVPaint.Create (new[] { cube }, Spot, Quaternion.identity, Decal, UVPaint.DecalSize (10));
		// The cube at x = 2 is expected to stay unpainted, so the size of 10 must not carry over
		// from the first call.
		UVPaint.Create (new[] { beside }, Spot, Quaternion.identity, Decal);
		Assert.Equal ("TotalRen", MainTexture (cube).name);
		Assert.Equal ("Bricks0", MainTexture (beside).name);

		Paint (wall, UVPaint.DecalColor (Color.white), UVPaint.NormalizedAlpha (.5f));
		Assert.Equal (.5f, DecalColor.a);
		// The same two options in the other order must leave the alpha at 0.5 as well.
		UVPaint.Restore (wall, Spot, Quaternion.identity, Decal, UVPaint.NormalizedAlpha (.5f), UVPaint.DecalColor (Color.white));
		Assert.Equal (.5f, DecalColor.a);
	}

	[Fact]
	public void RestoreRepaintsOnlyRenderersThatHoldARestoreContainer ()
	{
		// All three sit at the origin, but unpainted is never painted, so it has no
		// RestoreContainer for Restore to find.
		Renderer cube = Cube (0), unpainted = Cube (0), two = Cube (0, 2);
		Texture original = MainTexture (cube);
		UVPaint.Create (new[] { cube, two }, Spot, Quaternion.identity, Decal);
		Texture painted = MainTexture (cube), paintedSecond = MainTexture (two, 1);
		UVPaint.Restore (wall, Spot, Quaternion.identity, Decal);
		Assert.NotSame (painted, MainTexture (cube));
		Assert.False (painted);
		Assert.False (paintedSecond);
		Assert.Equal ("TotalRen", MainTexture (cube).name);
		Assert.Equal ("Bricks0", MainTexture (unpainted).name);

		// After FullRestore, a further Restore must not destroy the original that came back.
		UVPaint.FullRestore (wall);
		UVPaint.Restore (wall, Spot, Quaternion.identity, Decal);
		Assert.True (original);
	}

	[Fact]
	public void SaveStateForRestoreKeepsWhatIsPaintedOrBaked ()
	{
		Renderer cube = Cube (0), baked = Cube (0);
		Paint (wall);
		// baked is baked without ever being painted.
		UVPaint.FIX (baked);
		Texture bakedTexture = MainTexture (baked);
		UVPaint.SaveStateForRestore (wall);
		Assert.Equal ("TotalRest", Assert.IsType<Texture2D> (Saved (cube)).name);
		// The baked texture itself becomes the saved one and is renamed TotalRest, instead of
		// being copied.
		Assert.Same (bakedTexture, Saved (baked));
		Assert.Equal ("TotalRest", bakedTexture.name);
	}

	[Fact]
	public void FullRestoreGoesBackToTheSavedTexture ()
	{
		Renderer cube = Cube (0);
		Texture original = MainTexture (cube);
		Paint (wall);
		// Two paints in a row must still lead FullRestore back to the very first texture.
		Paint (wall);
		UVPaint.FullRestore (wall);
		Assert.Same (original, MainTexture (cube));

		Paint (wall);
		// A saved state replaces the original as the texture that FullRestore returns to.
		UVPaint.SaveStateForRestore (wall);
		Texture saved = Saved (cube);
		Paint (wall);
		UVPaint.FullRestore (wall);
		Assert.Same (saved, MainTexture (cube));
	}

	[Fact]
	public void FixBakesEachMaterialIntoATexture2D ()
	{
		Renderer cube = Cube (0, 2);
		Texture original = MainTexture (cube);
		Paint (wall);
		Texture painted = MainTexture (cube);
		UVPaint.FIX (cube);
		for (int i = 0; i < 2; i++)
			Assert.Equal ("TotalFor", Assert.IsType<Texture2D> (MainTexture (cube, i)).name);
		Assert.False (painted);

		// Once the original is back, baking must leave it alive.
		UVPaint.FullRestore (wall);
		UVPaint.FIX (cube);
		Assert.True (original);
	}

	[Fact]
	public void FixWithAPathWritesAPngForEachSavedPropertyOfEachMaterial ()
	{
		string folder = Directory.CreateTempSubdirectory ().FullName;
		Renderer cube = Cube (0, 2), unpainted = Cube (3);
		Paint (wall);
		// Each file is named from the renderer's name, the property and the material index. The
		// unpainted cube is expected to write none.
		UVPaint.FIX (cube, folder);
		UVPaint.FIX (unpainted, folder);
		Assert.Equal (new[] { "Cube0_MainTex0.png", "Cube0_MainTex1.png" }, Directory.GetFiles (folder).Select (Path.GetFileName).Order ());
		// The stub encodes a blank PNG of the texture's size, so only the width can be checked.
		Assert.Equal (128, Png.Open (File.ReadAllBytes (Path.Combine (folder, "Cube0_MainTex1.png"))).Width);
		Assert.Equal ("TotalFor", MainTexture (cube, 1).name);

		UVPaint.FullRestore (wall);
		UVPaint.FIX (cube, folder);
		Assert.True (Saved (cube));
	}

	/// <summary>
	/// Plays the host's part: sends the message to the GameObject of each FixRenDec in the active
	/// scene.
	/// </summary>
	static void Deliver (string message)
	{
		foreach (FixRenDec fix in UnityEngine.Object.FindObjectsOfType (typeof (FixRenDec)))
			fix.gameObject.SendMessage (message);
	}

	[Fact]
	public void FixRenDecBakesPaintOncePerPaintWhenTheGamePauses ()
	{
		Renderer cube = Cube (0);
		// A renderer whose only material is null stays in the scene while FixRenDec bakes.
		Cube (3).sharedMaterials = new Material[1];
		Paint (wall);
		Paint (wall);
		// Painting twice is expected to leave a single FixRenDec.
		Assert.Single (UnityEngine.Object.FindObjectsOfType (typeof (FixRenDec)));
		Deliver ("OnApplicationPause");
		Assert.Equal ("TotalFor", Assert.IsType<Texture2D> (MainTexture (cube)).name);

		// A render texture put in by hand, with no paint call, must not be baked by the next
		// pause.
		cube.sharedMaterials[0].mainTexture = new RenderTexture (8, 8, 0, RenderTextureFormat.Default) { name = "TotalRen" };
		Deliver ("OnApplicationPause");
		Assert.IsType<RenderTexture> (MainTexture (cube));
	}

	[Fact]
	public void FixRenDecBakesPaintWhenTheGameRegainsFocus ()
	{
		Renderer cube = Cube (0);
		Cube (3).sharedMaterials = new Material[1];
		Paint (wall);
		Deliver ("OnApplicationFocus");
		Assert.Equal ("TotalFor", MainTexture (cube).name);
	}

	[Fact]
	public void LegacyCreateKeepsTheOriginalsInTextures ()
	{
		Renderer cube = Cube (0, 2);
		Texture original = MainTexture (cube, 1);
		// The legacy overload takes a bool, a number and a colour in place of options, and keeps
		// originals in Textures by material index.
		UVPaint.Create (wall, Spot, Quaternion.identity, Decal, false, 1, Color.white);
		Assert.Equal ("TotalRen", MainTexture (cube, 1).name);
		Assert.Same (original, cube.GetComponent<RestoreContainer> ().Textures[1]);
		Assert.True (original);
	}

	[Fact]
	public void LegacyRestoreRepaintsOnlyRenderersThatHoldARestoreContainer ()
	{
		Renderer cube = Cube (0), two = Cube (0, 2);
		UVPaint.Create (wall, Spot, Quaternion.identity, Decal, false, 1, Color.white);
		Texture painted = MainTexture (cube), paintedSecond = MainTexture (two, 1);
		// Made after the paint call, so it never received a RestoreContainer.
		Renderer unpainted = Cube (0);
		UVPaint.Restore (wall, Spot, Quaternion.identity, Decal, 1, 1);
		Assert.NotSame (painted, MainTexture (cube));
		Assert.False (painted);
		Assert.False (paintedSecond);
		Assert.True (cube.GetComponent<RestoreContainer> ().Textures[0]);
		Assert.Equal ("TotalRen", MainTexture (cube).name);
		Assert.Equal ("Bricks0", MainTexture (unpainted).name);
	}
}
