/*
 * Smooths a boolean condition sampled on game ticks into an integer level from 0 to MAX, which the
 * public methods expose as a 0..1 float, a colour between two colours, or a one-shot pulse. Each
 * call moves the stored sample toward MAX or 0 by the fraction of duration elapsed since the last
 * call. It then records the tick, the sample and the tick at which the raw condition last flipped.
 * As a struct, it must be called on the stored field and not on a copy, or the update is lost.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GameLib
{
    public struct BinaryTicker
    {

        int _lastTick;
        int _lastSample;
        /// <summary>
        /// Tick at which the raw condition last changed; the delay is counted from here, not from
        /// when the effective condition turned true.
        /// </summary>
        int _lastChange;
        bool _lastVal;

        const int MAX = 1024;

        public bool LastValue { get { return _lastVal; } }

        public float GetFadeInVal(bool condition, int duration, int delay = 0)
        {
            return GetFadeInVal(GameEngine.Tick, condition, duration, delay);
        }
        public float GetFadeInVal(int tick, bool condition, int duration, int delay = 0)
        {
            int sample = DelaySampleHelper(tick, condition, duration, delay);

            return ease.Linear(0f, 1f, sample, MAX);
        }
        public Color GetFadeInColor(bool condition, int duration, Color low, Color high, int delay = 0)
        {
            return GetFadeInColor(GameEngine.Tick, condition, duration, low, high, delay);
        }
        public Color GetFadeInColor(int tick, bool condition, int duration, Color low, Color high, int delay = 0)
        {
            int sample = DelaySampleHelper(tick, condition, duration, delay);
            return math.Fade(low, high, sample, MAX);
        }

        public float GetSparseFadeInVal(bool condition, int duration, int delay = 0)
        {
            return GetSparseFadeInVal(GameEngine.Tick, condition, duration, delay);
        }
        public float GetSparseFadeInVal(int tick, bool condition, int duration, int delay = 0)
        {
            int sample = SparseDelaySampleHelper(tick, condition, duration, delay);
            return ease.Linear(0f, 1f, sample, MAX);
        }

        public bool GetDelayedPulse(bool condition, int delay)
        {
            return GetDelayedPulse(GameEngine.Tick, condition, delay);
        }
        /// <summary>
        /// With duration 1 and one call per tick, the sample jumps to MAX once the condition has
        /// held for delay ticks. Firing stores false as the last value, so the next true call
        /// counts as a fresh change and the delay restarts: a held condition pulses every delay + 1
        /// ticks.
        /// </summary>
        public bool GetDelayedPulse(int tick, bool condition, int delay)
        {
            int sample = DelaySampleHelper(tick, condition, 1, delay);
            if(sample>MAX/2)
            {
                Update(tick, false, sample);
                return true;
            }
            return false;
        }

        private int DelaySampleHelper(int tick, bool condition, int duration, int delay = 0)
        {
            int tickdelta = tick - _lastTick;
            int lastchange = condition == _lastVal ? (tick - _lastChange) : 0;
            bool effectivecondition = condition && !(lastchange < delay);

            // Blends the old sample toward the target by tickdelta/duration; e.g. last 0, duration
            // 10, one tick, target MAX gives 1024 / 10 = 102. Longer gaps overshoot and are
            // clamped below, and duration 0 throws on integer division.
            var differencelast = ((_lastSample * (duration - tickdelta)) + (effectivecondition ? MAX : 0) * tickdelta) / duration;

            differencelast = math.Clamp(differencelast, 0, MAX);
            Update(tick, condition, differencelast);
            return differencelast;
        }
        private int SparseDelaySampleHelper(int tick, bool condition, int duration, int delay = 0)
        {
            int tickdelta = tick - _lastTick;
            int lastchange = condition == _lastVal ? (tick - _lastChange) : 0;
            bool effectiveCondition = condition && !(lastchange < delay);

            int differencelast;
            // A gap of more than 4 ticks counts as a single tick, so a long pause advances the
            // fade by one step only: last 0, duration 10 gives 102 however large the gap.
            if(tickdelta > 4)
            {
                differencelast = ((_lastSample * Math.Max(0,(duration - 1))) + (effectiveCondition ? MAX : 0)) / duration;
            }else
            {
                differencelast = ((_lastSample * (duration - tickdelta)) + (effectiveCondition ? MAX : 0) * tickdelta) / duration;
            }
            

            differencelast = math.Clamp(differencelast, 0, MAX);
            Update(tick, condition, differencelast);
            return differencelast;
        }
        private void Update(int tick, bool condition, int sample)
        {
            if (condition != _lastVal)
            {
                _lastVal = condition;
                _lastChange = tick;
            }
            _lastTick = tick;
            _lastSample = sample;
        }

    }
}
