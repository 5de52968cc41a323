/*
 * Component that only holds data: an array of textures and a list of string-keyed texture maps.
 */
using UnityEngine;
using System.Collections.Generic;


namespace evteRio
{
	public class RestoreContainer : MonoBehaviour
	{
		public Texture[] Textures;
		public List<Dictionary<string,Texture>> Texture_by_Property = new List<Dictionary<string, Texture>>();
	}
}
