/*
 * Empty component with no fields or methods.
 */
using UnityEngine;


namespace evteRio
{
	public class IgnoreUVPaint : MonoBehaviour {

	}
}
