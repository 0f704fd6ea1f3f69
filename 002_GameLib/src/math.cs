using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace GameLib
{
	/// <summary>
	/// Math helpers. Angles are radians unless the name says degrees; (time, duration) pairs are
	/// ticks, and time outside 0..duration is held at its end.
	/// </summary>
	public static class math
	{
		public const float fPI = (float)Math.PI;

		/// <summary>
		/// Never negative: Mod(-1, 4) is 3.
		/// </summary>
		public static int Mod(int value, int modulus)
		{
			int r = value % modulus;
			if (r < 0)
				r += Math.Abs(modulus);
			return r;
		}

		/// <summary>
		/// Rounds toward negative infinity: Div(-1, 4) is -1.
		/// </summary>
		public static int Div(int value, int divisor)
		{
			int q = value / divisor;
			if (value % divisor != 0 && (value < 0) != (divisor < 0))
				q--;
			return q;
		}

		public static int CeilingDiv(int value, int divisor)
		{
			return -Div(-value, divisor);
		}

		public static int Clamp(int value, int min, int max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static float Clamp(float value, float min, float max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static int Max(params int[] values)
		{
			return values.Max();
		}

		public static int Slide(int start, int end, int time, int duration)
		{
			if (time >= duration)
				return end;
			if (time <= 0)
				return start;
			return start + (end - start) * time / duration;
		}

		public static float Slide(float start, float end, int time, int duration)
		{
			return Slide(start, end, (float)time, (float)duration);
		}

		public static float Slide(float start, float end, float time, float duration)
		{
			if (time >= duration)
				return end;
			if (time <= 0)
				return start;
			return start + (end - start) * time / duration;
		}

		/// <summary>
		/// Colour from start to end over duration, eased by method (linear when null).
		/// </summary>
		public static Color Fade(Color start, Color end, int time, int duration, ease.funcEasing method = null)
		{
			float amount = method == null ? Slide(0f, 1f, time, duration) : method(0f, 1f, time, duration);
			return Color.Lerp(start, end, amount);
		}

		/// <summary>
		/// Moves average 1/window of the way toward sample.
		/// </summary>
		public static float RollingAverage(float average, float sample, int window)
		{
			return average + (sample - average) / window;
		}

		public static Vector2 RollingAverage(Vector2 average, Vector2 sample, int window)
		{
			return average + (sample - average) / window;
		}

		public static int Ceiling(float value)
		{
			return (int)Math.Ceiling(value);
		}

		public static int Floor(float value)
		{
			return (int)Math.Floor(value);
		}

		public static int Round(float value)
		{
			return (int)Math.Round(value);
		}

		public static float RoundToNearest(float value, float step)
		{
			return (float)Math.Round(value / step) * step;
		}

		/// <summary>
		/// Inside min..max the value is kept. Outside, it is pulled toward the nearer bound by factor
		/// of its distance, and snaps to the bound once within epsilon of it.
		/// </summary>
		public static float Clampish(float value, float min, float max, float factor, float epsilon)
		{
			float bound;
			if (value < min)
				bound = min;
			else if (value > max)
				bound = max;
			else
				return value;

			float result = value + (bound - value) * factor;
			if (Math.Abs(result - bound) < epsilon)
				return bound;
			return result;
		}

		/// <summary>
		/// start to mid by midTime, then mid to end by duration.
		/// </summary>
		public static Color ColorCurve(Color start, Color mid, Color end, int time, int midTime, int duration)
		{
			if (time < midTime)
				return Fade(start, mid, time, midTime);
			return Fade(mid, end, time - midTime, duration - midTime);
		}

		/// <summary>
		/// min up to max and back down over each period of duration.
		/// </summary>
		public static float Cycle(float min, float max, int time, int duration)
		{
			float phase = 1f * Mod(time, duration) / duration;
			float amount = phase < 0.5f ? phase * 2 : (1 - phase) * 2;
			return min + (max - min) * amount;
		}

		/// <summary>
		/// from to to, then jumps back to from, over each period of duration.
		/// </summary>
		public static float CycleOneWay(float from, float to, int time, int duration)
		{
			return from + (to - from) * Mod(time, duration) / duration;
		}

		public static float DegreesToRadians(float degrees)
		{
			return degrees * fPI / 180f;
		}

		public static float RadiansToDegrees(float radians)
		{
			return radians * 180f / fPI;
		}

		public static Vector2 DirectionToVector(float radians)
		{
			return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
		}

		/// <summary>
		/// Angle of direction, the inverse of DirectionToVector.
		/// </summary>
		public static float FacingDirection(Vector2 direction)
		{
			return (float)Math.Atan2(direction.Y, direction.X);
		}

		public static float FacingDirection(Vector2 from, Vector2 to)
		{
			return FacingDirection(to - from);
		}

		/// <summary>
		/// a - b taken the short way round, in -pi..pi: b plus the result points the way a does.
		/// </summary>
		public static float DiffBetweenDirections(float a, float b)
		{
			float diff = (a - b) % (2 * fPI);
			if (diff > fPI)
				diff -= 2 * fPI;
			else if (diff < -fPI)
				diff += 2 * fPI;
			return diff;
		}

		/// <summary>
		/// from turned toward to the short way round, reaching it at duration.
		/// </summary>
		public static float FaceTowards(float from, float to, int time, int duration)
		{
			return from + Slide(0f, DiffBetweenDirections(to, from), time, duration);
		}

		public static Vector2 RotateAround(Vector2 vector, float radians)
		{
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			return new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
		}

		public static Vector2 RotateAroundPoint(Vector2 center, Vector2 point, float radians)
		{
			return center + RotateAround(point - center, radians);
		}

		/// <summary>
		/// Largest uniform scale at which tex fits inside w x h.
		/// </summary>
		public static float FindScaleToFitImage(Texture2D tex, int w, int h)
		{
			return Math.Min(1f * w / tex.Width, 1f * h / tex.Height);
		}
	}
}
