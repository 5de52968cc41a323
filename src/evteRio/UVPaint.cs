/*
 * Paints decals into renderer textures by rendering each hit renderer, one at a time, through an
 * orthographic camera and a projector that share one hidden service object. The result is written
 * back to the material as a new render texture. Fluent setters store options in static fields. The
 * params-based Create and Restore read those fields, and Reset_All_Options clears them at the end
 * of the call. Detect must run first in every paint entry point so the camera, projector, quad and
 * shaders exist. Each pass then moves the service object, gives the renderer its own layer, swaps
 * shaders so only one material draws, renders, and puts layers and shaders back. A
 * RestoreContainer on each painted renderer keeps the first texture seen per material and
 * property, which Restore, SaveStateForRestore and FullRestore use, while FIX bakes current
 * textures into plain Texture2D objects and can save them as PNG files.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
namespace evteRio
{
 /// <summary>
 /// All state is static, so every call reconfigures the same camera, projector, quad and working
 /// material rather than owning its own.
 /// </summary>
 public class UVPaint:MonoBehaviour
 {
    
	
	/// <summary>
	/// Each setter returns this so the call can sit in an Options argument list. The setting itself
	/// lives in the static field the setter writes. It takes effect because arguments are evaluated
	/// before the Create or Restore body reads those fields.
	/// </summary>
	private static UVPaint_Options option=null;

	/// <summary>
	/// Option fields read by the params-based Create and Restore. Reset_All_Options writes these
	/// same defaults back after those calls.
	/// </summary>
	private static float Decal_Size=1;
	private static bool is_TwoSided=false;
	private static float Angle_in_Degrees=0;
	private static Color Decal_Color=Color.white;
	private static float Normalized_Alpha=1;
	private static string Shader_Property_Name="_MainTex";
	private static bool Edit_As_SharedMaterial;
	private static float Normalized_Deep_Alpha=.5f;
	private static Vector4 UVPosition=new Vector4(0,0,1,1);


	public static UVPaint_Options SetUVPos(Vector4 Value)
	{
		UVPosition=Value;
		return option;
	}

	/// <summary>
	/// Scales the projection: the orthographic size becomes 0.3 times this value. For example, 2
	/// gives 0.6 and a background quad 1.2 units wide.
	/// </summary>
	public static UVPaint_Options DecalSize (float Value)
	{
		Decal_Size=Value;
		return option;
	}

	public static UVPaint_Options isTwoSided (bool Value)
	{
		is_TwoSided=Value;
		return option;
	}

	/// <summary>
	/// Create applies this as an extra roll of the service object about its local z axis after
	/// positioning, which turns the decal within its plane.
	/// </summary>
	public static UVPaint_Options AngleInDegrees (float Value)
	{
		Angle_in_Degrees=Value;
		return option;
	}

	/// <summary>
	/// Names the texture property that is painted and tracked in RestoreContainer. FIX with a path
	/// also overwrites this field while it walks the saved properties.
	/// </summary>
	public static UVPaint_Options ShaderPropertyName (string Value)
	{
		Shader_Property_Name=Value;
		return option;
	}

	/// <summary>
	/// When true, sharedMaterials are edited, so every renderer using that material sees the
	/// change. Otherwise Renderer.materials yields per-renderer instances.
	/// </summary>
	public static UVPaint_Options EditAsSharedMaterial (bool Value)
	{
		Edit_As_SharedMaterial=Value;
		return option;
	}

	/// <summary>
	/// Sent to the projector material as _DeepAngle, but only when that material has the property.
	/// </summary>
	public static UVPaint_Options Normalized_DeepAlpha (float Value)
	{
		Normalized_Deep_Alpha=Value;
		return option;
	}

	/// <summary>
	/// These flags record which of DecalColor and NormalizedAlpha has run, so the alpha product is
	/// applied exactly once whatever the order. Both are only ever set to true in this class.
	/// </summary>
	private static bool ColorStarted;
	private static bool AlphaStarted;
	/// <summary>
	/// If NormalizedAlpha ran first, its value is folded into this colour's alpha here. For
	/// example, NormalizedAlpha(0.5) followed by DecalColor with alpha 0.8 stores alpha 0.4.
	/// </summary>
	public static UVPaint_Options DecalColor (Color Value)
	{
		ColorStarted=true;
		if (AlphaStarted)		
		{
			Value.a*=Normalized_Alpha;
		}
		Decal_Color=Value;
		return option;
	}

	/// <summary>
	/// If DecalColor ran first, the stored colour's alpha is scaled now, so both orders give the
	/// same product. Create and Restore apply Normalized_Alpha themselves only while one flag is
	/// still false.
	/// </summary>
	public static UVPaint_Options NormalizedAlpha (float Value)
	{
		AlphaStarted=true;	
		if (ColorStarted) 		
		{
			Decal_Color.a*=Value;
		}
		Normalized_Alpha=Value;
		return option;
	}

 	/// <summary>
 	/// Projector shaders taken from the ShadeCont prefab: one-sided paint, two-sided paint and
 	/// restore. GetMaterial and GetMaterialRestore swap them into WorkMaterial.
 	/// </summary>
 	private static Shader
		PC,
		PCTwoSides,
		PCRestore;
	/// <summary>
	/// The one material used as projector.material in every pass. Its shader and textures are
	/// overwritten per call, so nothing set on it carries over intentionally.
	/// </summary>
	private static Material WorkMaterial;


	/// <summary>
	/// Loaded lazily by FIX and used there as _Dec in place of a real decal.
	/// </summary>
	private static Texture2D emptyTexture;
	/// <summary>
	/// Quad parked on layer 31 in front of the camera that shows a material's current texture.
	/// Scaled to twice the orthographic size, it fills the square view.
	/// </summary>
	private static Renderer QuadRenderer;
	private static Transform QuadTransform;
	
	/// <summary>
	/// Loaded in Detect. During a render, EmptyShader goes on the material being painted and the
	/// shader loaded as Ign goes on its sibling materials.
	/// </summary>
	private static Shader EmptyShader;
	private static Shader IgnoreProjector;

 	/// <summary>
 	/// Projector and camera are both components of Dec, so moving or rotating Dec aims them
 	/// together. fix holds the persistent object made by CommonSet.
 	/// </summary>
 	private static Projector projector;
	private static Camera newcam;
	private static Transform Dec;
 	private static GameObject fix;
	
	/// <summary>
	/// Collects each property name the params-based Create has painted; Detect replaces it with an
	/// empty list on first setup.
	/// </summary>
	private static List<string> Shader_Propeties=new List<string>();

	/// <summary>
	/// Target and matrix for the depth pass, plus the global falloff texture ug.
	/// </summary>
	private static RenderTexture depth_Texture;
	private static Matrix4x4 texMatrix;
	private static Texture2D ug;

	/// <summary>
	/// Frame number of the last depth pass, so repeated calls in one frame reuse the same
	/// _ShadowMapTex.
	/// </summary>
	private static int FrameID;

 

/// <summary>
/// This Constructor has been deprecated. Use UVPaint.Create (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] 
/// </summary>
 [System.Obsolete("This Constructor has been deprecated. Use UVPaint.Create (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] ", true)]
public static void Brush 	(			GameObject 	TargetGameObject, 
										Vector3 	SpotPosition, 
										Quaternion 	SpotRotation, 
										Texture2D 	Decal,
										float 		Size,
										Color 		DecalColor)
	{
		// Marked obsolete as an error, so calls to Brush do not compile. The body is an older
		// per-material pass with no background quad.
		Detect ();CommonSet ();

		Dec.gameObject.SetActive (true);Dec.position = SpotPosition;Dec.rotation = SpotRotation;
		projector.orthographicSize = .3f * Size;		projector.material = GetMaterial (false);projector.material.color = DecalColor;
		projector.ignoreLayers = 0;
		newcam.orthographicSize = projector.orthographicSize;
		newcam.cullingMask = -1;

		RenderTexture ren;
 		Plane[] frustumPlains = GeometryUtility.CalculateFrustumPlanes (newcam);
		// Each painted renderer takes the next layer down, starting at 31. The projector ignores
		// every other layer, and the camera sees only layer 31 plus that one. For example, the
		// third renderer hit gets layer 29 and culling mask (1<<31)|(1<<29).
		int igLayer=32;
		
		Renderer[] rends = TargetGameObject.GetComponentsInChildren<Renderer> ();
		projector.gameObject.layer = 31;

		for (int i=0; i<rends.Length; i++)
		{
			// Skips renderers carrying IgnoreUVPaint (the service quad has one) and those whose
			// bounds lie outside the camera frustum.
			if ((rends[i].GetComponent<IgnoreUVPaint>() == null) && GeometryUtility.TestPlanesAABB (frustumPlains, rends[i].bounds))
			{
				int layer = rends[i].gameObject.layer;
				igLayer--;
				rends[i].gameObject.layer=igLayer;
				projector.ignoreLayers = ~(1 << igLayer);			  
		 		newcam.cullingMask = (1 << 31) | (1 << igLayer);

				// Having no container yet means this renderer was never painted, so its current
				// textures are recorded as the originals.
				bool RestorationNeed = false;
				RestoreContainer RC=null;
				if ((RC=rends[i].GetComponent<RestoreContainer>())==null)
				{
					RC=rends[i].gameObject.AddComponent<RestoreContainer>();
					RestorationNeed=true;
				}
				if (RestorationNeed)		RC.Textures=new Texture[rends[i].materials.Length];


				// Shaders are saved first because the material loop changes the shaders of all
				// materials; the saved list is put back afterwards.
				List<Shader> shaders = new List<Shader>();
				for (int j=0; j<rends[i].materials.Length; j++)
				{
					shaders.Add (rends[i].materials[j].shader);
					 
				}
				for (int j=0;j<rends[i].materials.Length;j++)
				{
					Shader shd = rends[i].materials[j].shader;			rends[i].materials[j].shader=EmptyShader;									
					
					for (int k=0;k<rends[i].materials.Length;k++)
					{
						// Compares material references; every other material gets the Ign shader,
						// so only material j uses EmptyShader during this render.
						if (rends[i].materials[k] != rends[i].materials[j])
						{
							rends[i].materials[k].shader=IgnoreProjector;
						}
					}
					
					// A material without a texture gets a blank 512x512 one so the render target
					// has a size to copy.
					if (!rends[i].materials[j].mainTexture) rends[i].materials[j].mainTexture=new Texture2D(512,512);
					
					if (RestorationNeed)
					{
						RC.Textures[j]=rends[i].materials[j].mainTexture;
						
					}					
					
					// The render target matches the source size. The name TotalRen marks it as a
					// paint result, and later calls test that name to decide what to destroy or
					// snapshot.
					ren = new RenderTexture (rends[i].materials[j].mainTexture.width,rends[i].materials[j].mainTexture.height,24,RenderTextureFormat.Default);
					ren.name="TotalRen";
					ren.wrapMode=TextureWrapMode.Repeat; 
					
					// In this older path, the projector material's main texture carries the
					// current texture instead of a background quad.
					projector.material.mainTexture = rends[i].materials[j].mainTexture;
					projector.material.SetTexture ("_Dec", Decal);
					
					newcam.targetTexture=ren;
					newcam.Render ();		
					if (!rends[i].materials[j].mainTexture.name.Equals ("TotalRen") &&!rends[i].materials[j].mainTexture.name.Equals ("TotalFor" )) Destroy (rends[i].materials[j].mainTexture );
					
					rends[i].materials[j].mainTexture =ren;
				
			  		
					rends[i].materials[j].shader=shd;				
				}
				
				for (int j=0; j<rends[i].materials.Length; j++)
				{
					rends[i].materials[j].shader=shaders[j];
				}
				// The original layer is put back before the next renderer takes the next free
				// layer.
				rends[i].gameObject.layer=layer;
			}
		}
		projector.material = null;
		newcam.targetTexture = null;Dec.gameObject.SetActive (false);
	}
	
/// <summary>
/// Bakes each material's main texture into a new readable Texture2D named TotalFor. The quad shows
/// the current texture, an empty decal is projected, the camera renders, and ReadPixels copies the
/// result.
/// </summary>
public static void 	FIX (	Renderer 	REN)
	{
  		Detect (); Dec.gameObject.SetActive (true);

		Dec.position = REN.gameObject.transform.position;
		Dec.rotation = REN.gameObject.transform.rotation;
 		// Turns Dec to face against the renderer's forward axis. The Translate below then moves it
 		// 0.3 along the renderer's own forward, so the camera looks back at it.
 		Dec.transform.forward = -Dec.transform.forward;
 		Dec.transform.Translate (-Dec.transform.forward * .3f, Space.World);

		// Fixed size 0.3 pairs with quad scale 0.6, twice the size, so the quad fills the square
		// view.
		projector.orthographicSize = .3f;		
		projector.material = GetMaterial (false);projector.ignoreLayers = 0;

		newcam.orthographicSize =  projector.orthographicSize;newcam.cullingMask = -1;

		QuadTransform.gameObject.SetActive (true);
		QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (.6f,.6f,1);QuadTransform.localPosition = new Vector3 (0,0,1);
		QuadTransform.localRotation = new Quaternion ();
		
		RenderTexture ren;

		int igLayer=32;
		projector.gameObject.layer = 31;
		int layer = REN.gameObject.layer;
		igLayer--;
		REN.gameObject.layer=igLayer;
		projector.ignoreLayers = ~(1 << igLayer);
		newcam.cullingMask = (1 << 31) | (1 << igLayer);
		RestoreContainer RC=REN.GetComponent<RestoreContainer>();
		List<Shader> shaders = new List<Shader>();
		for (int j=0;j<REN.materials.Length;j++)
		{shaders.Add(REN.materials[j].shader);}



		for (int i=0;i<REN.materials.Length;i++)
		{
			
			Shader shd = REN.materials[i].shader;			REN.materials[i].shader=EmptyShader;				
			
			for (int j=0;j<REN.materials.Length;j++)
			{
				if (REN.materials[j] != REN.materials[i])
				{
					REN.materials[j].shader=IgnoreProjector;
				}
			}
			
			if (!REN.materials[i].mainTexture) REN.materials[i].mainTexture=new Texture2D(512,512);
			ren = new RenderTexture (REN.materials[i].mainTexture.width,REN.materials[i].mainTexture.width,24,RenderTextureFormat.Default);
			ren.wrapMode=TextureWrapMode.Repeat;

			if (emptyTexture == null) emptyTexture = Resources.Load ("empty") as Texture2D;
			projector.material.SetTexture ("_Dec", emptyTexture);
			QuadRenderer.material.mainTexture = REN.materials[i].mainTexture;

			newcam.enabled = true;projector.enabled = true;
			newcam.targetTexture = ren;
			Texture2D T2=new Texture2D(REN.materials[i].mainTexture.width,REN.materials[i].mainTexture.width,TextureFormat.ARGB32,false);
			newcam.Render ();
			// ReadPixels copies from RenderTexture.active, so the target is made active before
			// reading and cleared afterwards.
			RenderTexture.active = ren;	
			T2.ReadPixels( new Rect(0, 0, ren.width, ren.height), 0, 0);
 			T2.name="TotalFor";
			T2.Apply();			
			
			newcam.targetTexture = null;
			RenderTexture.active = null;
			Destroy (ren);

			// The replaced texture is destroyed unless the renderer's RestoreContainer holds it as
			// a saved value in any property map.
			if (RC==null || !RC.Texture_by_Property.Exists (Tex_by_Name => Tex_by_Name.ContainsValue (REN.materials[i].mainTexture))) Destroy (REN.materials[i].mainTexture );
			REN.materials[i].mainTexture = T2;
			
			
			
			REN.materials[i].shader=shd;	
	
			
		}
		for (int j=0;j<REN.materials.Length;j++) 			REN.materials[j].shader=shaders[j];
		REN.gameObject.layer=layer;
		QuadRenderer.material.mainTexture = null;
		projector.material = null;
		newcam.targetTexture = null;Dec.gameObject.SetActive (false);
		

	}

/// <summary>
/// Same bake as FIX above, but only for renderers with a RestoreContainer, on sharedMaterials, and
/// once per property recorded for each material index. Each result is also saved as a PNG and set
/// back on its material.
/// </summary>
public static void 	FIX (	Renderer 	REN, 
							string 		PathToSaveImage)
	{
  		Detect (); Dec.gameObject.SetActive (true);

		Dec.position = REN.gameObject.transform.position;
		Dec.rotation = REN.gameObject.transform.rotation;
 		Dec.transform.forward = -Dec.transform.forward;
 		Dec.transform.Translate (-Dec.transform.forward * .3f, Space.World);

		projector.orthographicSize = .3f;		
		projector.material = GetMaterial (false);projector.ignoreLayers = 0;

		newcam.orthographicSize =  projector.orthographicSize;newcam.cullingMask = -1;

		QuadTransform.gameObject.SetActive (true);
		QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (.6f,.6f,1);QuadTransform.localPosition = new Vector3 (0,0,1);
		QuadTransform.localRotation = new Quaternion ();
		
		RenderTexture ren;

		int igLayer=32;
		projector.gameObject.layer = 31;
		int layer = REN.gameObject.layer;
		igLayer--;
		REN.gameObject.layer=igLayer;
		projector.ignoreLayers = ~(1 << igLayer);
		newcam.cullingMask = (1 << 31) | (1 << igLayer);

		RestoreContainer RST=REN.GetComponent<RestoreContainer>();	  		
		Material[] materials;
	  	if (RST!=null)
		{
			materials=REN.sharedMaterials;				 
			List<Shader> shaders = new List<Shader>();
			for (int j=0;j<materials.Length;j++)
			{shaders.Add(materials[j].shader);}
			

			for (int i=0;i<materials.Length;i++)
			{

				for (var Tex_by_Name_Enumerator=RST.Texture_by_Property[i].GetEnumerator(); Tex_by_Name_Enumerator.MoveNext();)
				{
					// Overwrites the static Shader_Property_Name with each recorded key.
					// Reset_All_Options at the end sets it back to _MainTex.
					Shader_Property_Name=Tex_by_Name_Enumerator.Current.Key;
					if (!materials[i].HasProperty(Shader_Property_Name))				
						continue;

					Texture Tex=materials[i].GetTexture(Shader_Property_Name);
					
					Shader shd = materials[i].shader;materials[i].shader=EmptyShader;				

					for (int j=0;j<materials.Length;j++)
					{
						if (materials[j] != materials[i])
						{
							materials[j].shader=IgnoreProjector;
						}
					}
					
					if (!Tex) 
					{
						Tex=new Texture2D(512,512);
						materials[i].SetTexture(Shader_Property_Name,Tex);
					}
					
					ren = new RenderTexture (Tex.width,Tex.width,24,RenderTextureFormat.Default);
					ren.wrapMode=TextureWrapMode.Repeat;
					
					
					QuadRenderer.material.mainTexture = Tex;
					
					if (emptyTexture == null) emptyTexture = Resources.Load ("empty") as Texture2D;
					projector.material.SetTexture ("_Dec", emptyTexture);
					
					newcam.enabled = true;projector.enabled = true;
					newcam.targetTexture = ren;
					Texture2D T2=new Texture2D(Tex.width,Tex.width,TextureFormat.ARGB32,false);
					newcam.Render ();
					RenderTexture.active = ren;	
					T2.ReadPixels( new Rect(0, 0, ren.width, ren.height), 0, 0);
					T2.name="TotalFor";
					T2.Apply();			
					
					newcam.targetTexture = null;
					RenderTexture.active = null;
					Destroy (ren);
					
					
					// The pre-bake texture is destroyed unless it is this material's saved
					// original.
					if (!RST.Texture_by_Property[i].ContainsValue (Tex)) 
						Destroy (Tex);
					
					var PNG_Bytes=T2.EncodeToPNG();
					// Adds a trailing slash; the file name joins renderer name, property and
					// material index. For example, folder Out, renderer Wall, _MainTex and index 0
					// give Out/Wall_MainTex0.png.
					if (!PathToSaveImage.EndsWith("/")) PathToSaveImage+="/";
					File.WriteAllBytes(PathToSaveImage+REN.name+Shader_Property_Name+i+".png",PNG_Bytes);
					
					materials[i].SetTexture(Shader_Property_Name, T2);
					// All shaders are put back after each property pass because the pass swapped
					// them.
					for (int j=0;j<materials.Length;j++) 			materials[j].shader=shaders[j];
				}
			}
		}
		REN.gameObject.layer=layer;
		QuadRenderer.material.mainTexture = null;
		projector.material = null;
		newcam.targetTexture = null;Dec.gameObject.SetActive (false);
		Reset_All_Options ();
	}

	/// <summary>
	/// Clears FixRenDec.Fixed on each paint call. Only the first time, it creates a
	/// scene-persistent object carrying a FixRenDec component.
	/// </summary>
	private static void CommonSet ()
	{
		FixRenDec.Fixed=false;
		if (fix == null) 
		{
			fix= new GameObject ("fixalldec");
			GameObject.DontDestroyOnLoad (fix);
			fix.AddComponent<FixRenDec>();
		}
	}

 	/// <summary>
 	/// Builds the shared service objects once, using a null WorkMaterial as the not-yet-built
 	/// marker; later calls only re-set the global _FalloffTex. Every paint entry point calls this
 	/// first because the rest of the class dereferences these fields.
 	/// </summary>
 	private static void Detect ()
		{
		if (WorkMaterial == null) 
		{
			Shader_Propeties=new List<string>() ;
			// The quad loses its collider and gains IgnoreUVPaint so it is never painted itself.
			// It persists across scenes and sits on layer 31, which every paint culling mask
			// includes.
			QuadRenderer = GameObject.CreatePrimitive (PrimitiveType.Quad).GetComponent<Renderer>();
			QuadRenderer.gameObject.name = "UVPaint Quad Renderer";
			 QuadRenderer.material = Resources.Load("UNLITmat") as Material;
		    QuadTransform=QuadRenderer.GetComponent<Transform>();
			Destroy (QuadTransform.GetComponent<Collider>());
			QuadTransform.gameObject.AddComponent<IgnoreUVPaint>();
			DontDestroyOnLoad(QuadTransform);
			QuadTransform.gameObject.layer=31;
			QuadTransform.gameObject.SetActive (false);

			EmptyShader = Resources.Load ("emptyShader") as Shader;
			IgnoreProjector = Resources.Load ("Ign") as Shader;

			Dec = new GameObject ("UVPaint Decal Service").GetComponent<Transform>();
			Dec.gameObject.SetActive (false) ;DontDestroyOnLoad (Dec);

			// Scales by 0.5 and offsets by 0.5 on x, y and z, mapping clip space -1..1 to 0..1.
			// For example, -1 gives 0, 0 gives 0.5 and 1 gives 1.
			depth_Texture = new RenderTexture (256,256,16,RenderTextureFormat.Depth);
			texMatrix = Matrix4x4.identity;
			texMatrix[0,0] = 0.5f;
			texMatrix[1,1] = 0.5f;
			texMatrix[2,2] = 0.5f;
			texMatrix[0, 3] = 0.5f ;
			texMatrix[1, 3] = 0.5f ;
			texMatrix[2, 3] = 0.5f ;

			ug = Resources.Load("ug") as Texture2D;
			DontDestroyOnLoad (ug);
			Shader.SetGlobalTexture("_FalloffTex",ug);
			
			projector = Dec.gameObject.AddComponent<Projector> ();
			projector.orthographic = true;
			projector.farClipPlane = 9999;
			
			// Aspect 1 makes the orthographic view square, 2 × orthographicSize on each side,
			// matching the square quad.
			newcam = Dec.gameObject.AddComponent<Camera> ();
			newcam.aspect = 1;
			newcam.orthographic = true;
			newcam.clearFlags = CameraClearFlags.Color;
			
			Dec.gameObject.SetActive (true) ;
			
			GameObject ShadeContPrefab = Resources.Load ("ShadeCont") as GameObject;
			ShadeCont ShadeContainer = ShadeContPrefab.GetComponent<ShadeCont>();
			
			PC = ShadeContainer.PC;

			PCTwoSides = ShadeContainer.PCTwoSides;			
			PCRestore = ShadeContainer.RestorePC;
			
			// WorkMaterial is assigned last. If an earlier step throws, the null check makes the
			// next call run the setup again.
			WorkMaterial = new Material (PC);
		}
		else
		{
			Shader.SetGlobalTexture ("_FalloffTex" ,ug);
		}
	}

		/// <summary>
		/// Always returns the same WorkMaterial with only its shader switched, so colour and
		/// textures from the previous call remain until overwritten.
		/// </summary>
		private static Material GetMaterial (bool TwoSides)
		{
			if ( TwoSides )
			WorkMaterial.shader = PCTwoSides;
			else
			WorkMaterial.shader = PC;

			return WorkMaterial;
		}

		private static Material GetMaterialRestore ()
		{
			WorkMaterial.shader = PCRestore;
		return WorkMaterial;
		}
	
/// <summary>
	/// This Constructor has been deprecated. Use UVPaint.Create (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] 
	/// </summary>
 [System.Obsolete("This Constructor has been deprecated. Use UVPaint.Create (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] ", false)]
 public static void Create 	(			GameObject 	TargetGameObject, 
										Vector3 	SpotPosition, 
										Quaternion 	SpotRotation, 
										Texture2D 	Decal, 
										bool 		TwoSides,
										float 		Size,
										Color 		DecalColor)
	{
		// Obsolete as a warning: paints only mainTexture, with explicit size, colour and two-sided
		// flag instead of the option fields.
		Detect (); CommonSet ();
		
		Dec.gameObject.SetActive (true) ;
		Dec.position = SpotPosition;
		Dec.rotation = SpotRotation;
		// Backs the service object 0.3 units away from the spot along its view direction, so
		// camera and projector sit in front of the surface.
		Dec.Translate (-Dec.forward*.3f, Space.World);
		
		
		
		
		
		// For example, Size 2 gives orthographic size 0.6, which doubles to 1.2 for the quad scale
		// and exactly covers the 1.2-unit view.
		float orthographicSize= .3f * Size;

		projector.orthographicSize = orthographicSize;
		projector.material = GetMaterial (TwoSides);projector.material.color = DecalColor;
		newcam.orthographicSize = projector.orthographicSize ;	
		orthographicSize*=2;	
		
		QuadTransform.gameObject.SetActive (true) ;
		QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (orthographicSize,orthographicSize,1);QuadTransform.localPosition = new Vector3 (0,0,1);
		QuadTransform.localRotation = new Quaternion ();
		
		RenderTexture ren;
		
		Plane[] frustumPlains = GeometryUtility.CalculateFrustumPlanes (newcam);
		int igLayer=32;
		projector.gameObject.layer = 31;
		
		Renderer[] rends = TargetGameObject.GetComponentsInChildren<Renderer> ();
		
		for (int i=0; i<rends.Length; i++)
		{
			if ((rends[i].GetComponent<IgnoreUVPaint>() == null) && GeometryUtility.TestPlanesAABB (frustumPlains, rends[i].bounds))
			{
				int layer = rends[i].gameObject.layer;
				igLayer--;
				rends[i].gameObject.layer=igLayer;
				projector.ignoreLayers = ~(1 << igLayer);			  
		 		newcam.cullingMask = (1 << 31) | (1 << igLayer);
				
				bool RestorationNeed = false;
				RestoreContainer RC=null;
				if ((RC=rends[i].GetComponent<RestoreContainer>())==null)
				{
					RC=rends[i].gameObject.AddComponent<RestoreContainer>();
					RestorationNeed=true;
				}		  
				
				
				// With one material there are no sibling materials to switch to the Ign shader.
				if (rends[i].materials.Length==1)
				{
					Shader shd = rends[i].material.shader;rends[i].material.shader=EmptyShader;								
					if (!rends[i].material.mainTexture) rends[i].material.mainTexture=new Texture2D(512,512);
					
					if (RestorationNeed)
					{	
						RC.Textures=new Texture[1];				
						RC.Textures[0]=rends[i].material.mainTexture;	
					}		
							
				 
					
					ren = new RenderTexture (rends[i].material.mainTexture.width,rends[i].material.mainTexture.height,24,RenderTextureFormat.Default);
					ren.name="TotalRen";
					ren.wrapMode=TextureWrapMode.Repeat; 
					
					
				
					QuadRenderer.material.mainTexture = rends[i].material.mainTexture;
					
					projector.material.SetTexture ("_Dec", Decal);
					
					newcam.targetTexture=ren;
					newcam.Render ();		
					// The replaced texture is destroyed unless it is the recorded original, which
					// must survive for Restore.
					if (rends[i].material.mainTexture != RC.Textures[0]) 
						Destroy (rends[i].material.mainTexture );
					
					rends[i].material.mainTexture =ren;
				  	
					rends[i].material.shader=shd;
				}
				else
				{
					if (RestorationNeed)
				  		RC.Textures=new Texture[rends[i].materials.Length];
				      
					
					
					List<Shader> shaders = new List<Shader>();
					for (int j=0; j<rends[i].materials.Length; j++)
					{
						shaders.Add (rends[i].materials[j].shader);
					}					
					
					for (int j=0;j<rends[i].materials.Length;j++)
					{
						Shader shd = rends[i].materials[j].shader;			rends[i].materials[j].shader=EmptyShader;									
						
						for (int k=0;k<rends[i].materials.Length;k++)
						{
							if (rends[i].materials[k] != rends[i].materials[j])
							{
								rends[i].materials[k].shader=IgnoreProjector;
							}
						}
						
						if (!rends[i].materials[j].mainTexture) rends[i].materials[j].mainTexture=new Texture2D(512,512);
						
						if (RestorationNeed)
						{
							RC.Textures[j]=rends[i].materials[j].mainTexture;
							
						}					
						
						ren = new RenderTexture (rends[i].materials[j].mainTexture.width,rends[i].materials[j].mainTexture.height,24,RenderTextureFormat.Default);
						ren.name="TotalRen";
						ren.wrapMode=TextureWrapMode.Repeat; 
						
				 		QuadRenderer.material.mainTexture = rends[i].materials[j].mainTexture;
						
						projector.material.SetTexture ("_Dec", Decal);
						
						newcam.targetTexture=ren;
						newcam.Render ();		
						if (rends[i].materials[j].mainTexture != RC.Textures[j]) Destroy (rends[i].materials[j].mainTexture );
						
						rends[i].materials[j].mainTexture =ren;
						
				  		
						rends[i].materials[j].shader=shd;				
					}
					
					for (int j=0; j<rends[i].materials.Length; j++)
					{
						rends[i].materials[j].shader=shaders[j];
					}
					
				}
				// The camera stays disabled between passes and draws only through the explicit
				// Render calls.
				newcam.enabled=false;
				rends[i].gameObject.layer=layer;
			}
		}
		
  		QuadRenderer.material.mainTexture = null;
		projector.material = null;
		newcam.targetTexture = null;Dec.gameObject.SetActive (false);
	}
 
/// <summary>
/// This Constructor has been deprecated. Use UVPaint.Restore (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] 
/// </summary>
  [System.Obsolete("This Constructor has been deprecated. Use UVPaint.Restore (GameObject TargetGameObject,Vector3 SpotPosition,Quaternion SpotRotation,Texture2D Decal, UVPaint Options[] ", false)]
 public static void Restore 	(			GameObject 	TargetGameObject, 
										Vector3 	SpotPosition, 
										Quaternion 	SpotRotation, 
										Texture2D 	Decal, 
										float 		Size,
										float		Normalized_Alpha)
	{ 
	// Older restore pass: like Create, but with the restore projector shader, alpha taken from
	// Normalized_Alpha, and the recorded original passed as _OrigTex. Renderers without a
	// RestoreContainer are skipped.
	Detect (); CommonSet ();
	
	Dec.gameObject.SetActive (true) ;
	Dec.position = SpotPosition;
	Dec.rotation = SpotRotation;
	Dec.Translate (-Dec.forward*.3f, Space.World);
		
	
	float orthographicSize= .3f * Size;
	
	projector.orthographicSize = orthographicSize;		
	orthographicSize*=2;
	
	
	QuadTransform.gameObject.SetActive (true) ;
	QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (orthographicSize,orthographicSize,1);QuadTransform.localPosition = new Vector3 (0,0,1);
	QuadTransform.localRotation = new Quaternion ();
	
	
				
				
	projector.material = GetMaterialRestore ();
	projector.material.color=new Color (1,1,1,Normalized_Alpha);
	newcam.orthographicSize = projector.orthographicSize ;	

	RenderTexture ren;
	RestoreContainer RC=null;	
	Plane[] frustumPlains = GeometryUtility.CalculateFrustumPlanes (newcam);
	int igLayer=32;
	projector.gameObject.layer = 31;
	
	Renderer[] rends = TargetGameObject.GetComponentsInChildren<Renderer> ();
	
	for (int i=0; i<rends.Length; i++)
	{
		if ((rends[i].GetComponent<IgnoreUVPaint>() == null) && GeometryUtility.TestPlanesAABB (frustumPlains, rends[i].bounds))
		{
			RC=rends[i].GetComponent<RestoreContainer>();
			int layer = rends[i].gameObject.layer;
			igLayer--;
			rends[i].gameObject.layer=igLayer;
			projector.ignoreLayers = ~(1 << igLayer);			  
	 		newcam.cullingMask = (1<<31) | (1 <<igLayer);	  	
						
			
			// A renderer never painted has no originals to bring back, so only its layer is
			// handled.
			if (RC!=null)
			{
				if (rends[i].materials.Length==1)
				{
					Shader shd = rends[i].material.shader;rends[i].material.shader=EmptyShader;				 
										
					
					ren = new RenderTexture (rends[i].material.mainTexture.width,rends[i].material.mainTexture.height,24,RenderTextureFormat.Default);
					ren.name="TotalRen";
					ren.wrapMode=TextureWrapMode.Repeat; 
					
				 	 
					QuadRenderer.material.mainTexture = rends[i].material.mainTexture;
					
					projector.material.SetTexture ("_Dec", Decal);
					projector.material.SetTexture ("_OrigTex", RC.Textures[0]);	
					
					newcam.targetTexture=ren;
					newcam.Render ();		
					if (rends[i].material.mainTexture != RC.Textures[0]) Destroy (rends[i].material.mainTexture );
					rends[i].material.mainTexture =ren;
				  	
					
					rends[i].material.shader=shd;	
					
				}
				else
				{
										
					List<Shader> shaders = new List<Shader>();
					for (int j=0; j<rends[i].materials.Length; j++)
					{
						shaders.Add (rends[i].materials[j].shader);
					}					
					
					for (int j=0;j<rends[i].materials.Length;j++)
					{
						Shader shd = rends[i].materials[j].shader;			rends[i].materials[j].shader=EmptyShader;									
						
						for (int k=0;k<rends[i].materials.Length;k++)
						{
							if (rends[i].materials[k] != rends[i].materials[j])
							{
								rends[i].materials[k].shader=IgnoreProjector;
							}
						}
						
						
						
												
						ren = new RenderTexture (rends[i].materials[j].mainTexture.width,rends[i].materials[j].mainTexture.height,24,RenderTextureFormat.Default);
						ren.name="TotalRen";
						ren.wrapMode=TextureWrapMode.Repeat; 
						
					 
						QuadRenderer.material.mainTexture = rends[i].materials[j].mainTexture;
						
						projector.material.SetTexture ("_Dec", Decal);
						projector.material.SetTexture ("_OrigTex", RC.Textures[j]);	
						
						newcam.targetTexture=ren;
						newcam.Render ();		
						if (rends[i].materials[j].mainTexture != RC.Textures[j]) Destroy (rends[i].materials[j].mainTexture );
						
						rends[i].materials[j].mainTexture =ren;
			
						
						rends[i].materials[j].shader=shd;				
					}
					
					for (int j=0; j<rends[i].materials.Length; j++)
					{
						rends[i].materials[j].shader=shaders[j];
					}
					
				}
			}
			
			newcam.enabled=false;
			rends[i].gameObject.layer=layer;
		}
	}
	
	
  	QuadRenderer.material.mainTexture = null;
	projector.material = null;
	newcam.targetTexture = null;Dec.gameObject.SetActive (false);
	}
  
  public static void Restore 	(			GameObject 	TargetGameObject, 
											Vector3 	SpotPosition, 
											Quaternion 	SpotRotation, 
											Texture2D 	Decal,
											params UVPaint_Options[] Options)
	{
		// Paints the restore shader over the spot, passing the recorded original for
		// Shader_Property_Name as _OrigTex. Materials are touched only where a non-null original
		// exists for that property.
		Detect (); CommonSet ();
	
		Dec.gameObject.SetActive (true) ;
		Dec.position = SpotPosition;
		Dec.rotation = SpotRotation;
		Dec.Translate (-Dec.forward*.3f, Space.World);
	
	
		
		
		
		float orthographicSize= .3f * Decal_Size;

		projector.orthographicSize = orthographicSize;		
		orthographicSize*=2;
		
		
		QuadTransform.gameObject.SetActive (true) ;
		QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (orthographicSize,orthographicSize,1);QuadTransform.localPosition = new Vector3 (0,0,1);
		QuadTransform.localRotation = new Quaternion ();

  
				
				
		projector.material = GetMaterialRestore ();
		
		if (projector.material.HasProperty ("_DeepAngle"))
			projector.material.SetFloat ("_DeepAngle", Normalized_Deep_Alpha);

		projector.material.SetVector ("_UVPosition", UVPosition);

		// RGB is forced to white and only alpha matters. For example, with only
		// NormalizedAlpha(0.3) called, ColorStarted is false, so the default white alpha 1 becomes
		// 0.3.
		projector.material.color=new Color (1,1,1,(ColorStarted && AlphaStarted) ? Decal_Color.a : Decal_Color.a*Normalized_Alpha);
		newcam.orthographicSize = projector.orthographicSize ;	

		RenderTexture ren;
		RestoreContainer RC=null;	
		Plane[] frustumPlains = GeometryUtility.CalculateFrustumPlanes (newcam);
		int igLayer=32;
		projector.gameObject.layer = 31;
		
		Renderer[] rends = TargetGameObject.GetComponentsInChildren<Renderer> ();
		
		// Renders every layer into depth_Texture and publishes the matching matrix at most once
		// per frame. Later calls in the same frame reuse that depth data even if the spot differs.
		if (Time.frameCount!=FrameID)
		{
			newcam.cullingMask=-1;
		    newcam.targetTexture = depth_Texture;
			newcam.Render();
			Shader.SetGlobalMatrix("_ShadowProjectionMatrix", texMatrix * newcam.projectionMatrix * newcam.worldToCameraMatrix);
			Shader.SetGlobalTexture ("_ShadowMapTex",depth_Texture);
			FrameID=Time.frameCount;
		}
	
		Material[] materials = null;

		for (int i=0; i<rends.Length; i++)
		{
			if ((rends[i].GetComponent<IgnoreUVPaint>() == null) && GeometryUtility.TestPlanesAABB (frustumPlains, rends[i].bounds))
			{
				RC=rends[i].GetComponent<RestoreContainer>();
				int layer = rends[i].gameObject.layer;
				igLayer--;
				rends[i].gameObject.layer=igLayer;
				projector.ignoreLayers = ~(1 << igLayer);			  
		 		newcam.cullingMask = (1 << 31) | (1 << igLayer);	 
		 		
		 		if (Edit_As_SharedMaterial)
		 			materials = rends[i].sharedMaterials;
		 		else
		 			materials = rends[i].materials;

				if (RC!=null)
				{
					if (materials.Length==1)
					{
						// Restores only when a non-null original is recorded for the current
						// property; otherwise the material is left as it is.
						if ((RC.Texture_by_Property[0].ContainsKey(Shader_Property_Name)) && (RC.Texture_by_Property[0][Shader_Property_Name] != null))
						{
							Shader shd = materials[0].shader;materials[0].shader=EmptyShader;				 
							
							Texture Tex = materials[0].GetTexture(Shader_Property_Name);
							
							ren = new RenderTexture (Tex.width,Tex.height,24,RenderTextureFormat.Default);
							ren.name="TotalRen";
							ren.wrapMode=TextureWrapMode.Repeat; 
							
							QuadRenderer.material.mainTexture = Tex;								
				
							projector.material.SetTexture ("_Dec", Decal);
							projector.material.SetTexture ("_OrigTex", RC.Texture_by_Property[0][Shader_Property_Name]);
							projector.material.SetTexture ("_MainTex", Tex);

							newcam.targetTexture=ren;
							newcam.Render ();		
							// Keeps the original alive; only intermediate paint results are
							// destroyed.
							if (Tex != RC.Texture_by_Property[0][Shader_Property_Name]) 
								Destroy (Tex );
							materials[0].SetTexture (Shader_Property_Name,ren);	
							
							materials[0].shader=shd;	
						}
						
					}
					else
					{
						
						List<Shader> shaders = new List<Shader>();
						for (int j=0; j<materials.Length; j++)
						{
							shaders.Add (materials[j].shader);
						}					
						
						for (int j=0;j<materials.Length;j++)
						{
							if ((RC.Texture_by_Property[j].ContainsKey(Shader_Property_Name)) && (RC.Texture_by_Property[j][Shader_Property_Name] != null))
							{
								Shader shd = materials[j].shader;materials[j].shader=EmptyShader;									
								Texture Tex = materials[j].GetTexture(Shader_Property_Name);	
								for (int k=0;k<materials.Length;k++)
								{
									if (materials[k] != materials[j])
									{
										materials[k].shader=IgnoreProjector;
									}
								}
								
								ren = new RenderTexture (Tex.width,Tex.height,24,RenderTextureFormat.Default);
								ren.name="TotalRen";
								ren.wrapMode=TextureWrapMode.Repeat; 
								
								QuadRenderer.material.mainTexture = Tex;
									
				
								projector.material.SetTexture ("_Dec", Decal);
								projector.material.SetTexture ("_OrigTex", RC.Texture_by_Property[j][Shader_Property_Name]);
								projector.material.SetTexture ("_MainTex", Tex);
								
								newcam.targetTexture=ren;
								newcam.Render ();		
								if (Tex != RC.Texture_by_Property[j][Shader_Property_Name]) 
									Destroy (Tex );
								
								materials[j].SetTexture (Shader_Property_Name,ren);
																
								materials[j].shader=shd;										
							}	
							
							
						}
						for (int j=0; j<materials.Length; j++)
						{
							materials[j].shader=shaders[j];
						}
						
					}
				}
				
				
				newcam.enabled=false;
				rends[i].gameObject.layer=layer;
			}
		}
  		
		
  		QuadRenderer.material.mainTexture = null;
		projector.material = null;
		newcam.targetTexture = null;
		Dec.gameObject.SetActive (false);
		Reset_All_Options ();
	}

	/// <summary>
	/// Makes the current painted state the new restore point. A TotalRen render texture is copied
	/// into a Texture2D named TotalRest, while a TotalFor bake is renamed and stored as is. A
	/// previous TotalRest snapshot is destroyed when replaced; any other stored texture is only
	/// dropped from the map.
	/// </summary>
	public static void SaveStateForRestore (	GameObject 	TargetGameObject,
												params UVPaint_Options[] Options)
	{
		RestoreContainer[] RC=TargetGameObject.GetComponentsInChildren<RestoreContainer>();
		
		Material[] materials = null;
		for (int j=0;j<RC.Length;j++)
		{
			Renderer REN = RC[j].GetComponent<Renderer>();
			
		 	if (Edit_As_SharedMaterial)
		 		materials = REN.sharedMaterials;
		 	else
		 		materials = REN.materials;

			for (int i=0; i<materials.Length;i++)
			{
				if ((RC[j].Texture_by_Property[i].ContainsKey(Shader_Property_Name)) && (RC[j].Texture_by_Property[i][Shader_Property_Name] != null))
				{
					Texture Tex=materials[i].GetTexture(Shader_Property_Name);
					if (Tex.name.Equals ("TotalRen"))
					{
						// ReadPixels reads the active render texture, so the painted target is
						// made active first.
						RenderTexture.active = Tex as RenderTexture;
						Texture2D T2=new Texture2D(Tex.width,Tex.height);
						T2.ReadPixels( new Rect(0, 0, Tex.width, Tex.height), 0, 0);
						T2.Apply();
						T2.name="TotalRest";
						
						if (RC[j].Texture_by_Property[i][Shader_Property_Name].name.Equals ("TotalRest"))
							Destroy (RC[j].Texture_by_Property[i][Shader_Property_Name]);
						RC[j].Texture_by_Property[i][Shader_Property_Name]=T2;
					}
					else if (Tex.name.Equals ("TotalFor"))
					{
						Tex.name="TotalRest";
						
						if (RC[j].Texture_by_Property[i][Shader_Property_Name].name.Equals ("TotalRest"))
							Destroy (RC[j].Texture_by_Property[i][Shader_Property_Name]);
						RC[j].Texture_by_Property[i][Shader_Property_Name]=Tex;
					}
				}
			}
		}
		Reset_All_Options ();
	}

	/// <summary>
	/// Puts each stored texture (original or last TotalRest snapshot) back on its material. The
	/// current texture is destroyed first when it is a TotalRen or TotalFor result; materials
	/// already showing a TotalRest texture are left alone.
	/// </summary>
	public static void FullRestore (	GameObject 	TargetGameObject,
										params UVPaint_Options[] Options)
	{
		RestoreContainer[] RC=TargetGameObject.GetComponentsInChildren<RestoreContainer>();
		
		Material[] materials = null;
		for (int j=0;j<RC.Length;j++)
		{
			Renderer REN = RC[j].GetComponent<Renderer>();
			
		 	if (Edit_As_SharedMaterial)
		 		materials = REN.sharedMaterials;
		 	else
		 		materials = REN.materials;

			for (int i=0; i<materials.Length;i++)
			{
				if ((RC[j].Texture_by_Property[i].ContainsKey(Shader_Property_Name)) && (RC[j].Texture_by_Property[i][Shader_Property_Name] != null))
				{
					Texture Tex=materials[i].GetTexture(Shader_Property_Name);
					if (!Tex.name.Equals ("TotalRest"))
					{
						if (Tex.name.Equals ("TotalFor") || Tex.name.Equals ("TotalRen"))
							Destroy (Tex);
						Tex=RC[j].Texture_by_Property[i][Shader_Property_Name];
						materials[i].SetTexture (Shader_Property_Name,Tex);
					}
				}
			}
		}
		Reset_All_Options ();
	}

	/// <summary>
	/// Paints every active Renderer in the hierarchy, the root's included, through the array
	/// overload.
	/// </summary>
	public static void Create 	(			GameObject 	TargetGameObject, 
										Vector3 	SpotPosition, 
										Quaternion 	SpotRotation, 
										Texture2D 	Decal,
										params UVPaint_Options[] Options)
	{
		Renderer[] rends = TargetGameObject.GetComponentsInChildren<Renderer> ();
		Create (rends, SpotPosition, SpotRotation, Decal, Options);
	}

	public static void Create 	(			Renderer[] 	Renderers, 
										Vector3 	SpotPosition, 
										Quaternion 	SpotRotation, 
										Texture2D 	Decal,
										params UVPaint_Options[] Options)
	{
		// Main paint pass: position and roll the service object, configure projector and quad from
		// the option fields, and run the depth pass if needed. Each renderer is then painted
		// material by material, and the options are reset.
		Detect (); CommonSet ();
		
		Dec.gameObject.SetActive (true) ;
		Dec.position = SpotPosition;
		Dec.rotation = SpotRotation;
		Dec.Translate (-Dec.forward*.3f, Space.World);
		Dec.Rotate (new Vector3 (0,0,Angle_in_Degrees));
		
		float orthographicSize= .3f * Decal_Size;

		projector.orthographicSize = orthographicSize;
		projector.material = GetMaterial (is_TwoSided);
		
		if (projector.material.HasProperty ("_DeepAngle"))
			projector.material.SetFloat ("_DeepAngle", Normalized_Deep_Alpha);

		projector.material.SetVector ("_UVPosition", UVPosition);

		// Alpha is folded in here only while one of the two setters has not been used. Decal_Color
		// is reset to white at the end anyway.
		if (!ColorStarted || !AlphaStarted)
			Decal_Color.a*=Normalized_Alpha;
		projector.material.color = Decal_Color;
		newcam.orthographicSize = projector.orthographicSize ;	
		orthographicSize*=2;	
		
		QuadTransform.gameObject.SetActive (true) ;
		QuadTransform.parent = Dec;QuadTransform.localScale = new Vector3 (orthographicSize,orthographicSize,1);QuadTransform.localPosition = new Vector3 (0,0,1);
		QuadTransform.localRotation = new Quaternion ();
		
		RenderTexture ren;
		
		Plane[] frustumPlains = GeometryUtility.CalculateFrustumPlanes (newcam);
		int igLayer=32;
		projector.gameObject.layer = 31;
		
		// The depth pass feeds the one-sided shader, so two-sided decals skip it; otherwise it
		// runs at most once per frame.
		if (!is_TwoSided && Time.frameCount!=FrameID)
		{
			newcam.cullingMask=-1;
		    newcam.targetTexture = depth_Texture;
			newcam.Render();
			Shader.SetGlobalMatrix("_ShadowProjectionMatrix", texMatrix * newcam.projectionMatrix * newcam.worldToCameraMatrix);
			Shader.SetGlobalTexture ("_ShadowMapTex",depth_Texture);
			FrameID=Time.frameCount;
		}
		
		Material[] materials = null;
		
		for (int i=0; i<Renderers.Length; i++)
		{
			if ((Renderers[i].GetComponent<IgnoreUVPaint>() == null) && GeometryUtility.TestPlanesAABB (frustumPlains, Renderers[i].bounds))
			{
				int layer = Renderers[i].gameObject.layer;
				igLayer--;
				Renderers[i].gameObject.layer=igLayer;
				projector.ignoreLayers = ~(1 << igLayer);			  
		 		newcam.cullingMask = (1 << 31) | (1 << igLayer);
		 		
		 		if (Edit_As_SharedMaterial)
		 			materials = Renderers[i].sharedMaterials;
		 		else
		 			materials = Renderers[i].materials;
				
				bool RestorationNeed = false;
				RestoreContainer RC=null;
				if ((RC=Renderers[i].GetComponent<RestoreContainer>())==null)
				{
					RC=Renderers[i].gameObject.AddComponent<RestoreContainer>();
					RestorationNeed=true;
				}
				
				if (materials.Length==1)
				{
					// First paint of this renderer creates one property map with a null
					// placeholder, which the first texture read below fills in.
					if (RestorationNeed)
					{
						RC.Textures=new Texture[1];
						Dictionary<string, Texture> Tex_by_Name=new Dictionary<string, Texture>();
						Tex_by_Name.Add (Shader_Property_Name,null);
						RC.Texture_by_Property.Add (Tex_by_Name);
					}
					else
					{
						// An existing container gets a placeholder for a property not painted
						// before.
						if (!RC.Texture_by_Property[0].ContainsKey(Shader_Property_Name))
							RC.Texture_by_Property[0].Add (Shader_Property_Name,null);
					}
					
					// Materials lacking the property are skipped, but their placeholder stays
					// null.
					if (materials[0].HasProperty(Shader_Property_Name))
					{
						Shader shd = materials[0].shader;
						Texture Tex = materials[0].GetTexture(Shader_Property_Name);
						materials[0].shader=EmptyShader;
						
						if (!Tex)
						{
							Tex=new Texture2D(512,512);
							materials[0].SetTexture(Shader_Property_Name,Tex);
						}
						
						// The null placeholder takes the first texture seen, which becomes the
						// restore original. Later paints find it non-null and keep it.
						if ((RC.Texture_by_Property[0].ContainsKey(Shader_Property_Name)) && (RC.Texture_by_Property[0][Shader_Property_Name] == null))
						{
							RC.Texture_by_Property[0][Shader_Property_Name]=Tex;
						}
						
						ren = new RenderTexture (Tex.width,Tex.height,24,RenderTextureFormat.Default);
						ren.name="TotalRen";
						ren.wrapMode=TextureWrapMode.Repeat; 
						
						QuadRenderer.material.mainTexture = Tex;
						
						projector.material.SetTexture ("_Dec", Decal);
						
						newcam.targetTexture=ren;
						newcam.Render ();		
						// The texture is destroyed only if it is not the recorded original, so
						// Restore and FullRestore can still reach it.
						if (Tex != RC.Texture_by_Property[0][Shader_Property_Name]) 
							Destroy (Tex );
						
						materials[0].SetTexture (Shader_Property_Name,ren);
						materials[0].shader=shd;
						
						if (!Shader_Propeties.Contains(Shader_Property_Name))
							Shader_Propeties.Add (Shader_Property_Name);
					}
				}
				else
				{
					// Multi-material renderers get one property map per material index, in
					// material order, which all restore methods index by that same position.
					if (RestorationNeed)
					{
						RC.Textures=new Texture[materials.Length];
						for (int j=0; j<materials.Length; j++)
						{
							Dictionary<string, Texture> Tex_by_Name=new Dictionary<string, Texture>();
							Tex_by_Name.Add (Shader_Property_Name,null);
							RC.Texture_by_Property.Add (Tex_by_Name);
						}
					}
					else
					{
						for (int j=0; j<materials.Length; j++)
						{
							if (!RC.Texture_by_Property[j].ContainsKey(Shader_Property_Name))
								RC.Texture_by_Property[j].Add (Shader_Property_Name,null);
						}
					}
					
					List<Shader> shaders = new List<Shader>();
					for (int j=0; j<materials.Length; j++)
					{
						shaders.Add (materials[j].shader);
					}
					
					for (int j=0;j<materials.Length;j++)
					{
						if (materials[j].HasProperty(Shader_Property_Name))
						{
							Texture Tex = materials[j].GetTexture(Shader_Property_Name);
							Shader shd = materials[j].shader;materials[j].shader=EmptyShader;
							
							for (int k=0;k<materials.Length;k++)
							{
								if (materials[k] != materials[j])
								{
									materials[k].shader=IgnoreProjector;
								}
							}
							
							if (!Tex)
							{
								Tex=new Texture2D(512,512);
								materials[j].SetTexture(Shader_Property_Name,Tex);
							}
							
							if ((RC.Texture_by_Property[j].ContainsKey(Shader_Property_Name)) && (RC.Texture_by_Property[j][Shader_Property_Name] == null))
							{
								RC.Texture_by_Property[j][Shader_Property_Name]=Tex;
							}
							
							ren = new RenderTexture (Tex.width,Tex.height,24,RenderTextureFormat.Default);
							ren.name="TotalRen";
							ren.wrapMode=TextureWrapMode.Repeat; 
							
							QuadRenderer.material.mainTexture = Tex;
							
							projector.material.SetTexture ("_Dec", Decal);
							
							newcam.targetTexture=ren;
							newcam.Render ();		
							if (Tex != RC.Texture_by_Property[j][Shader_Property_Name]) 
								Destroy (Tex );
							
							materials[j].SetTexture (Shader_Property_Name,ren);
							materials[j].shader=shd;
							
							// Every shader is restored after each painted material, so the next
							// material's pass starts from the original shaders.
							for (int k=0; k<materials.Length; k++)
							{
								materials[k].shader=shaders[k];
							}
							
							if (!Shader_Propeties.Contains(Shader_Property_Name))
								Shader_Propeties.Add (Shader_Property_Name);
						}
					}
				}
				newcam.enabled=false;
				Renderers[i].gameObject.layer=layer;
			}
			projector.material.SetVector ("_UVPosition", UVPosition);
		}
		
  		QuadRenderer.material.mainTexture = null;
		projector.material = null;
		newcam.targetTexture = null;Dec.gameObject.SetActive (false);
		Reset_All_Options ();
	}

	/// <summary>
	/// Writes the option defaults back. ColorStarted and AlphaStarted are not touched, so they keep
	/// their last values.
	/// </summary>
	private static void Reset_All_Options ()
	{
		Decal_Size=1;
		is_TwoSided=false;
		Angle_in_Degrees=0;
		Decal_Color=Color.white;
		Normalized_Alpha=1;
		Shader_Property_Name="_MainTex";
		Edit_As_SharedMaterial=false;
		Normalized_Deep_Alpha=.5f;
		UVPosition=new Vector4(0,0,1,1);
	}
 }
}
