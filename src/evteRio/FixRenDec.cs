
/*
 * Scans every loaded Renderer once, from Unity's pause or focus callback, and passes each renderer
 * having a material whose main texture is named TotalRen to UVPaint.FIX. Both callbacks run the
 * same scan, and a shared static flag lets only the first one do it.
 */
using UnityEngine;
using System;

namespace evteRio
{
	public class FixRenDec : MonoBehaviour
	{

		/// <summary>
		/// Static, so it is shared by every instance; setting it back to false allows one more
		/// scan.
		/// </summary>
		public static bool Fixed;


		void OnApplicationPause ()
		{

			if (!Fixed) {
				Debug.LogError ("FixRenDec - OnApplicationPause - begin");

				Renderer[] Renderers = FindObjectsOfType (typeof	(UnityEngine.Renderer)) as Renderer[];

				for (int i = 0; i < Renderers.Length; i++) {
				
					// Keeps FIX to one call per renderer: with materials [A, TotalRen, TotalRen]
					// it runs at index 1 only.
					bool RendererFixed = false;
				
					for (int ii = 0; ii < (Renderers [i].sharedMaterials).Length; ii++) {
					
						// Null materials and materials with no main texture are skipped.
						if (Renderers [i].sharedMaterials [ii] && Renderers [i].sharedMaterials [ii].mainTexture && Renderers [i].sharedMaterials [ii].mainTexture.name.Equals ("TotalRen") && !RendererFixed) {
							UVPaint.FIX (Renderers [i]);
							RendererFixed = true;
						}
						
					}
				}
			
				Debug.LogError ("FixRenDec - OnApplicationPause - end");
				Fixed = true;
			}	
		}


		void OnApplicationFocus ()
		{
	
			if (!Fixed) {

				Renderer[] Renderers = FindObjectsOfType (typeof	(UnityEngine.Renderer)) as Renderer[];
			
				for (int i = 0; i < Renderers.Length; i++) {
				
					bool RendererFixed = false;
								
					for (int ii = 0; ii < (Renderers [i].sharedMaterials).Length; ii++) {
											
						if (Renderers [i].sharedMaterials [ii] && Renderers [i].sharedMaterials [ii].mainTexture && Renderers [i].sharedMaterials [ii].mainTexture.name.Equals ("TotalRen") && !RendererFixed) {
							UVPaint.FIX (Renderers [i]);
							RendererFixed = true;
						}
												
					}
				}

				Fixed = true;
				
			}	
		}

	}
	
	
	
}
