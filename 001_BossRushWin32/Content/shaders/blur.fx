// Weighted blur along one direction: SGame sets the taps (offsets in texture space) and their weights.
#if OPENGL
	#define PS_SHADERMODEL ps_3_0
#else
	#define PS_SHADERMODEL ps_4_0_level_9_3
#endif

#define SAMPLE_COUNT 15

sampler TextureSampler : register(s0);

float2 SampleOffsets[SAMPLE_COUNT];
float SampleWeights[SAMPLE_COUNT];

float4 MainPS(float4 position : SV_Position, float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
	float4 c = 0;
	for (int i = 0; i < SAMPLE_COUNT; i++)
	{
		c += tex2D(TextureSampler, texCoord + SampleOffsets[i]) * SampleWeights[i];
	}
	return c;
}

technique GaussianBlur
{
	pass P0
	{
		PixelShader = compile PS_SHADERMODEL MainPS();
	}
}
