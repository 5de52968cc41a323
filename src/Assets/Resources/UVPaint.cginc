// UV Paint's decal pass, shared by PC, PCTwoSides and RestorePC. The projector draws each mesh it
// meets at the mesh's UV coordinates, so that the decal camera paints into the render texture the
// texels that the decal covers, over the quad that shows the current texture.
#include "UnityCG.cginc"

sampler2D _Dec;
sampler2D _FalloffTex;
sampler2D _OrigTex;
UNITY_DECLARE_DEPTH_TEXTURE (_ShadowMapTex);
float4x4 unity_Projector;
float4x4 unity_ProjectorClip;
float4x4 _ShadowProjectionMatrix;
float4 _UVPosition;
fixed4 _Color;
float _DeepAngle;

struct v2f
{
	float4 pos : SV_POSITION;
	float2 uv : TEXCOORD0;
	float4 dec : TEXCOORD1;
	float4 falloff : TEXCOORD2;
	float4 shadow : TEXCOORD3;
};

v2f vert (appdata_base v)
{
	v2f o;
	o.pos = float4 (v.texcoord.x * 2 - 1, (v.texcoord.y * 2 - 1) * _ProjectionParams.x, 0.5, 1);
	o.uv = v.texcoord.xy;
	o.dec = mul (unity_Projector, v.vertex);
	o.falloff = mul (unity_ProjectorClip, v.vertex);
	o.shadow = mul (_ShadowProjectionMatrix, mul (unity_ObjectToWorld, v.vertex));
	return o;
}

fixed4 frag (v2f i) : SV_Target
{
	float2 uv = i.dec.xy / i.dec.w;
	clip (float4 (uv, 1 - uv));
	// _UVPosition: the rectangle of _Dec that is the decal, xy its offset and zw its size.
	fixed4 c = tex2D (_Dec, _UVPosition.xy + uv * _UVPosition.zw) * _Color;
	c.a *= tex2Dproj (_FalloffTex, UNITY_PROJ_COORD (i.falloff)).a;
#ifndef UVPAINT_TWO_SIDES
	// Only the first surface that the decal meets, and what lies within _DeepAngle behind it.
	float3 s = i.shadow.xyz / i.shadow.w;
	float depth = SAMPLE_DEPTH_TEXTURE (_ShadowMapTex, s.xy);
#if defined (UNITY_REVERSED_Z)
	depth = 1 - depth;
#endif
	c.a *= step (s.z, depth + _DeepAngle * 0.001);
#endif
#ifdef UVPAINT_RESTORE
	c.rgb = tex2D (_OrigTex, i.uv).rgb;
#endif
	return c;
}
