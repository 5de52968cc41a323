Shader "evteRio/emptyShader"
{
	SubShader
	{
		Pass
		{
			ColorMask 0
			ZWrite Off
		}
	}
}
