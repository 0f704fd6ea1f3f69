/*
 * IMeasurement is a pixel value that queues itself whenever the value changes. ProcessLayoutEvents
 * later notifies each queued measurement's weakly held listeners in waves, so changes that cause
 * further changes keep propagating until the queue drains. The operators build derived
 * measurements through meas factories. IDimension wraps a measurement, subscribes to it, and
 * re-raises its changes as an ordinary event.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class IMeasurement
    {
        int _pixelValue = 0;

        public int PixelValue
        {
            get { return _pixelValue; }
            protected set
            {
                // Only a real change queues a broadcast. A measurement that changes twice before
                // processing is queued twice.
                if (value != _pixelValue)
                {
                    _pixelValue = value;
                    _needBroadcast.Add(this);
                }
            }
        }

        public int CalculatePixelValue()
        {
            return _pixelValue;
        }

        static List<IMeasurement> _needBroadcast = new List<IMeasurement>();

        public static void ProcessLayoutEvents()
        {
            if (!_needBroadcast.Any())
                return;

            using (SPerformance.UseBlock("IMeasurement proccess"))
            {
                // Caps propagation at 100 waves. Each wave copies and clears the queue before
                // notifying, so measurements changed by listeners go into the next wave instead of
                // the list being walked.
                for (int i = 0; i < 100; ++i)
                {
                    SPerformance.BeginBlock("IMeasurement wave");
                    var toBroadcast = util.CopyList(_needBroadcast);
                    _needBroadcast.Clear();

                    foreach (var im in toBroadcast)
                    {
                        SPerformance.BeginBlock("IMeasurement broadcast");
                        // Sends the value current at broadcast time, not the value at the moment
                        // the measurement was queued.
                        im.evMeasureChanged.Trigger(listener => listener.meas_evMeasureChanged(im.PixelValue));
                        SPerformance.EndBlock();
                    }
                    SPerformance.EndBlock();

                    if (!_needBroadcast.Any())
                        break;
                }
            }
        }

        public WeakEventManager<IListenForMeasChange> evMeasureChanged = new WeakEventManager<IListenForMeasChange>();


        /// <summary>
        /// Lets plain numbers such as a zero margin be used wherever a measurement is expected.
        /// </summary>
        public static implicit operator IMeasurement(int pixelScaled) => meas.PixelScaled(pixelScaled);

        public static IMeasurement operator +(IMeasurement c1, IMeasurement c2)
        {
            // A null right operand returns c1 unchanged, so optional pads can be added without
            // null checks.
            if (c2 == null)
                return c1;

            return meas.Combined(c1, c2);
        }
        public static IMeasurement operator -(IMeasurement measure) => meas.Negative(measure);
        public static IMeasurement operator -(IMeasurement c1, IMeasurement c2)
        {
            if (c2 == null)
                return c1;

            // Subtraction is built as addition of a negated measurement.
            return c1 + -c2;
        }
        public static IMeasurement operator *(IMeasurement measure, float multiplier) => meas.Proportional(measure, multiplier);
        /// <summary>
        /// Division becomes scaling by the reciprocal, so dividing by 2f scales by 0.5. A divisor
        /// of 0 gives an infinite multiplier.
        /// </summary>
        public static IMeasurement operator /(IMeasurement measure, float divisor) => meas.Proportional(measure, 1/divisor);

        public override string ToString()
        {
            return "(" + PixelValue + "px) " + GetType().Name;
        }

    }

    public class IDimension : IListenForMeasChange
    {
        public delegate void MeasureChanged(int pixelValue);
        public event MeasureChanged evMeasureChanged;

        IMeasurement _meas;

        public IDimension(IMeasurement meas)
        {
            _meas = meas;
            // The subscription is weak, so the measurement does not keep this IDimension alive.
            // Once nothing else references it, it stops receiving changes.
            _meas.evMeasureChanged.Subscribe(this);
        }

        public void meas_evMeasureChanged(int pixelValue)
        {
            evMeasureChanged?.Invoke(pixelValue);
        }

        public static implicit operator IMeasurement(IDimension dim) => dim?._meas;
        /// <summary>
        /// Null passes through both ways. Converting a measurement creates a new IDimension with
        /// its own subscription each time.
        /// </summary>
        public static implicit operator IDimension(IMeasurement meas) => meas == null ? null : new IDimension(meas);
        public static implicit operator IDimension(int pixelScaled) => meas.PixelScaled(pixelScaled);



        public int PixelValue => _meas.PixelValue;
    }
}
