/*
 * Plain class, not a MonoBehaviour, that declares no members.
 */
using UnityEngine;


namespace evteRio
{
	public class UVPaint_Options
	{
	
	}
}
