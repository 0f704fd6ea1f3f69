/*
 * Periodic waveform helpers that turn an integer step within a repeating duration into a value,
 * for animating floats, ints and XNA colors. Most wrap the step into one period with math.Mod and
 * then choose a phase; Sine relies on the sine's own period, and Square uses the % operator
 * instead.
 */
using System;
namespace GameLib
{
	public static class cycle
	{
		public static float Sine(float amplitude, int step, int duration)
		{
			// With duration 100, step 25 gives sin(pi/2) times amplitude, so output spans minus to
			// plus amplitude.
			return (float)Math.Sin((Math.PI * 2) * step / duration) * amplitude;
		}
		public static float Sine(float min, float max, int step, int duration)
		{
			// For min 2 and max 6, amplitude is 2 and the wave is centred on 4, swinging between 2
			// and 6.
			float amplitude = (max - min) / 2f;
			return min + amplitude + Sine(amplitude, step, duration);
		}

		public static float SawTooth(float amplitude, int step, int duration)
		{
			return SawTooth(0, amplitude, step, duration);
		}
		public static float SawTooth(float start, float end, int step, int duration)
		{
			step = math.Mod(step, duration);
			return ease.Linear(start, end, step, duration);
		}
		public static float Square(float low, float high, float percentHigh, int step, int duration)
		{
			// With percentHigh 0.25 and duration 100, steps 0 to 25 return high because the test
			// is strictly greater, and 26 to 99 return low.
			float savePercent = 1f*(step % duration)/duration;
			if (savePercent > percentHigh)
					return low;
			return high;
		}
		public static int Square(int low, int high, float percentHigh, int step, int duration)
		{
			float savePercent = 1f*(step % duration)/duration;
			if (savePercent > percentHigh)
					return low;
			return high;
		}
		public static int iSquareSine(int low, int high, int step, int duration)
		{
			step = math.Mod(step, duration);
			// Quarters run middle, low, middle, high; with duration 8, steps 0-1, 2-3, 4-5 and
			// 6-7.
			if (step < duration / 4)
				return (low + high) / 2;
			if (step < (duration * 2) / 4)
				return low;
			if (step < (duration * 3) / 4)
				return (low + high) / 2;
			return high;
		}

		public static float FadeBetween(float first, float second, int step, int duration)
		{
			step = math.Mod(step, duration);
			// The first half slides first toward second and the second half slides back.
			int firstTime = duration / 2;
			if (step < firstTime)
				return math.Slide(first, second, step, firstTime);
			else
				return math.Slide(second, first, step - firstTime, firstTime);
		}
		public static Microsoft.Xna.Framework.Color FadeBetween(Microsoft.Xna.Framework.Color first, Microsoft.Xna.Framework.Color second,
			int step, int duration)
		{
			step = math.Mod(step, duration);
			int firstTime = duration / 2;
			if (step < firstTime)
				return math.Fade(first, second, step, firstTime, null);
			else
				return math.Fade(second, first, step - firstTime, firstTime, null);
		}
		public static Microsoft.Xna.Framework.Color Pulse(Microsoft.Xna.Framework.Color primary, Microsoft.Xna.Framework.Color secondary,
				int step, int duration)
		{
			step = math.Mod(step, duration);
			// Primary is held for half the period, then FadeBetween runs a full out-and-back fade
			// within the remaining half.
			int primaryTime = duration / 2;
			if (step < primaryTime)
				return primary;
			else
				return FadeBetween(primary, secondary, step - primaryTime, primaryTime);
		}
		public static float Pulse(float a, float b,
				int step, int duration)
		{
			step = math.Mod(step, duration);
			int primaryTime = duration / 2;
			if (step < primaryTime)
				return a;
			else
				return FadeBetween(a, b, step - primaryTime, primaryTime);
		}
	}
}
