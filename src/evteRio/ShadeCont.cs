/*
 * Component with three public shader fields and no behaviour of its own.
 */
using UnityEngine;

namespace evteRio
{
	public class ShadeCont : MonoBehaviour
	{
	
		public Shader PC;
		public Shader PCTwoSides;
		public Shader RestorePC;



	}
}
