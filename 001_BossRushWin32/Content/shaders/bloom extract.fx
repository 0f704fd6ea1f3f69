// Bright pass: keeps only the part of each pixel above a fixed threshold.
#if OPENGL
	#define PS_SHADERMODEL ps_3_0
#else
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

static const float Threshold = 0.25;

sampler TextureSampler : register(s0);

float4 MainPS(float4 position : SV_Position, float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
	float4 c = tex2D(TextureSampler, texCoord);
	return saturate((c - Threshold) / (1 - Threshold));
}

technique BloomExtract
{
	pass P0
	{
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
}
