// Adds the blurred bloom (batch texture) over the scene (BaseTexture), each with its own intensity and saturation.
#if OPENGL
	#define PS_SHADERMODEL ps_3_0
#else
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float BloomIntensity;
float BaseIntensity;
float BloomSaturation;
float BaseSaturation;

sampler BloomSampler : register(s0);

texture BaseTexture;
sampler BaseSampler : register(s1) = sampler_state
{
	Texture = (BaseTexture);
	MinFilter = Linear;
	MagFilter = Linear;
	AddressU = Clamp;
	AddressV = Clamp;
};

float4 AdjustSaturation(float4 color, float saturation)
{
	float grey = dot(color.rgb, float3(0.3, 0.59, 0.11));
	return lerp(grey, color, saturation);
}

float4 MainPS(float4 position : SV_Position, float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
	float4 bloom = AdjustSaturation(tex2D(BloomSampler, texCoord), BloomSaturation) * BloomIntensity;
	float4 base = AdjustSaturation(tex2D(BaseSampler, texCoord), BaseSaturation) * BaseIntensity;

	// Darken the scene where the bloom is bright, so bright parts do not burn out.
	base *= (1 - saturate(bloom));

	return base + bloom;
}

technique BloomCombine
{
	pass P0
	{
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
}
