Shader "evteRio/Ign"
{
	SubShader
	{
		Tags { "IgnoreProjector"="True" }
		Pass
		{
			ColorMask 0
			ZWrite Off
		}
	}
}
