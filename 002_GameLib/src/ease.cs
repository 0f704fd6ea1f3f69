/*
 * Easing curves that map elapsed time within a duration to a value between start and end. They
 * come in int-time and float-time forms matching the two delegates. Helpers apply a curve to both
 * axes of a point, or run a curve out and back. Most curves return end exactly once time reaches
 * duration.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public static class ease
    {
        public delegate float funcEasing(float start, float end, int time, int duration);

        public delegate float funcFloatEasing(float start, float end, float time, float duration);

        public static Position Ease2D(funcEasing func, Position start, Position end, int time, int duration)
        {
            // The Position overload truncates each eased coordinate toward zero.
            int x = (int)func(start.X, end.X, time, duration);
            int y = (int)func(start.Y, end.Y, time, duration);
            return new Position(x, y);
        }

        public static Vector2 Ease2D(funcEasing func, Vector2 start, Vector2 end, int time, int duration)
        {
            float x = func(start.X, end.X, time, duration);
            float y = func(start.Y, end.Y, time, duration);
            return new Vector2(x, y);
        }

        public static float ThereAndBackAgain(funcEasing firstHalf, funcEasing secondHalf, float start, float mid,
                    int time, int duration)
        {
            // Each leg gets half the duration, rounded down. For duration 11, half is 5, and time
            // 10 is step 5 of 5 on the return leg, which already returns start.
            int half = duration / 2;
            if (time < half)
            {
                return firstHalf(start, mid, time, half);
            }
            else
            {
                return secondHalf(mid, start, time - half, half);
            }
        }

        public static float ThereAndBackAgain(funcEasing func, float start, float mid, int time, int duration)
        {
            int half = duration / 2;
            if (time < half)
            {
                return func(start, mid, time, half);
            }
            else
            {
                // Plays the same curve backwards by feeding it duration - time. For duration 20
                // and time 15, it evaluates step 5 of 10 on the outward curve, so the return
                // retraces that curve.
                return func(start, mid, duration - time, half);
            }
        }

        public static Vector2 ThereAndBackAgain2d(funcEasing firstHalf, funcEasing secondHalf, Vector2 start, Vector2 mid,
                    int time, int duration)
        {
            int half = duration / 2;
            if (time < half)
            {
                return Ease2D(firstHalf, start, mid, time, half);
            }
            else
            {
                return Ease2D(secondHalf, mid, start, time - half, half);
            }
        }

        public static float OutQuad(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            // Equals start + delta * t(2 - t), which is fast at first and slow at the end; t = 0.5
            // gives 75% of the way.
            return -(end - start) * normtime * (normtime - 2) + start;
        }

        public static float OutQuad(float start, float end, float time, float duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            return -(end - start) * normtime * (normtime - 2) + start;
        }

        public static float InOutQuad(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            // normtime runs from 0 to 2. The first half is delta * t²/2, so t = 0.5 gives 12.5%.
            // After the shift, the second half mirrors the first and passes 50% at the midpoint.
            float normtime = 2.0f * time / duration;
            float delta = (end - start);
            if (normtime < 1) return delta / 2 * normtime * normtime + start;
            normtime--;
            return -delta / 2 * (normtime * (normtime - 2) - 1) + start;
        }

        public static float InOutQuad(float start, float end, float time, float duration)
        {
            if (time >= duration) return end;

            float normtime = 2.0f * time / duration;
            float delta = (end - start);
            if (normtime < 1) return delta / 2 * normtime * normtime + start;
            normtime--;
            return -delta / 2 * (normtime * (normtime - 2) - 1) + start;
        }

        public static float InQuad(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            // Computes start + delta * t², which starts slowly; t = 0.5 gives 25%.
            return (end - start) * normtime * normtime + start;
        }

        public static float InQuad(float start, float end, float time, float duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            return (end - start) * normtime * normtime + start;
        }

        public static float InExpo(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float delta = (end - start);
            // The exponent runs from -10 to 0, so the value begins about 0.1% of the way along
            // (2^-10) rather than exactly at start, and climbs steeply near the end.
            float normtime = 10 * (1.0f * time / duration - 1);
            return delta * (float)Math.Pow(2, normtime) + start;
        }

        public static float OutExpo(float start, float end, int time, int duration)
        {
            // Mirrors InExpo by swapping the endpoints and reversing time. As a result, time 0
            // returns start exactly, while time = duration lands about 0.1% short of end.
            return InExpo(end, start, (duration - time), duration);
        }

        public static float Linear(float start, float end, int time, int duration)
        {
            return math.Slide(start, end, time, duration);
        }

        public static float Linear(float start, float end, float time, float duration)
        {
            return math.Slide(start, end, time, duration);
        }

        public static float Bounce(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            float delta = end - start;

            // Uses four parabolic segments split at 1/2.75, 2/2.75 and 2.5/2.75 of the way; each
            // later segment dips and rises back to the full delta. For t = 0.5, in the second
            // segment, the shifted value is -0.0455, and 7.5625 * 0.00207 + 0.75 ≈ 0.766.
            if (normtime < (1 / 2.75f))
            {
                return delta * (7.5625f * normtime * normtime) + start;
            }
            else if (normtime < (2 / 2.75f))
            {
                normtime -= (1.5f / 2.75f);
                return delta * (7.5625f * normtime * normtime + .75f) + start;
            }
            else if (normtime < (2.5f / 2.75f))
            {
                normtime -= (2.25f / 2.75f);
                return delta * (7.5625f * normtime * normtime + .9375f) + start;
            }
            else if (normtime < 1)
            {
                normtime -= (2.625f / 2.75f);
                return delta * (7.5625f * normtime * normtime + .984375f) + start;
            }
            return end;
        }

        public static float Overshoot(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration - 1;
            float delta = end - start;
            const float s = 1.70158f;
            // The shifted time u runs from -1 to 0, and the value passes beyond end before
            // settling. For t = 0.8, u = -0.2, giving 0.04 * (2.70158 * -0.2 + 1.70158) + 1 ≈
            // 1.046 of delta.
            return delta * (normtime * normtime * ((s + 1) * normtime + s) + 1) + start;
        }

        public static float Showoff(float start, float end, int time, int duration)
        {
            if (time >= duration) return end;

            float normtime = 1.0f * time / duration;
            float delta = end - start;
            // A cubic centered on the midpoint: it is 0 at t = 0, 0.5 at t = 0.5 and 1 at t = 1,
            // and flat in the middle. For t = 0.25 it gives -0.125/2 + 0.5 = 0.4375.
            float pos = (float)Math.Pow((normtime - .5f) * 2f, 3) / 2 + .5f;
            return start + delta * pos;
        }
    }
}
