using System;

namespace GameLib
{
	/// <summary>
	/// Random values in min..max. Each draws only from the Random passed in, so seeded generation
	/// repeats.
	/// </summary>
	public static class distribution
	{
		/// <summary>
		/// Bell curve around the midpoint with a sixth of the range as deviation, clamped to
		/// min..max.
		/// </summary>
		public static float Normal(float min, float max, Random rand)
		{
			// Box-Muller: 1 - NextDouble keeps the log away from 0.
			double u1 = 1.0 - rand.NextDouble();
			double u2 = rand.NextDouble();
			double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
			float value = (min + max) / 2 + (float)z * (max - min) / 6;
			return math.Clamp(value, min, max);
		}

		/// <summary>
		/// Exponential decay cut off at max: the chance falls by e^3 from min to max, so about
		/// two draws in three land in the lower third.
		/// </summary>
		public static float ExponentialDecay(float min, float max, Random rand)
		{
			const double k = 3.0;
			double u = rand.NextDouble();
			double x = -Math.Log(1.0 - u * (1.0 - Math.Exp(-k))) / k;
			return min + (max - min) * (float)x;
		}

		/// <summary>
		/// Square of a uniform draw scaled onto min..max: half the draws land in the lowest quarter.
		/// </summary>
		public static float Geometric(float min, float max, Random rand)
		{
			double u = rand.NextDouble();
			return min + (max - min) * (float)(u * u);
		}
	}
}
