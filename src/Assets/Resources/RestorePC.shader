Shader "evteRio/RestorePC"
{
	Properties
	{
		_Color ("Color", Color) = (1, 1, 1, 1)
		_Dec ("Decal", 2D) = "white" {}
		_UVPosition ("UV Position", Vector) = (0, 0, 1, 1)
		_DeepAngle ("Deep Angle", Range (0, 1)) = 0.5
		_OrigTex ("Saved Texture", 2D) = "white" {}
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
			#define UVPAINT_RESTORE
			#include "UVPaint.cginc"
			ENDCG
		}
	}
}
