Shader "evteRio/PCTwoSides"
{
	Properties
	{
		_Color ("Color", Color) = (1, 1, 1, 1)
		_Dec ("Decal", 2D) = "white" {}
		_UVPosition ("UV Position", Vector) = (0, 0, 1, 1)
	}
	SubShader
	{
		Tags { "Queue"="Transparent" }
		Pass
		{
			Cull Off
			ZWrite Off
			ZTest Always
			Blend SrcAlpha OneMinusSrcAlpha
			CGPROGRAM
			#pragma vertex vert
			#pragma fragment frag
			#define UVPAINT_TWO_SIDES
			#include "UVPaint.cginc"
			ENDCG
		}
	}
}
