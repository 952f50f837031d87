/*
 * Quantizes doubles without sorting them. Intervals start either equal-width between the data's
 * minimum and maximum or at caller-supplied bounds. A fixed number of passes then moves each inner
 * border halfway between neighboring means and recomputes the means by scanning all values. Empty
 * intervals are kept, with their mean set to their own midpoint. The base class then builds
 * borders, means and body.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Algorithm
{
    public class SmallQuantizer :
        AbstractQuantizer<double>
    {
        private int _countIterations;
        private List<QuantInterval<double>> _intervals;
        public SmallQuantizer(int countIterations)
        {
            _countIterations = countIterations;
        }

        public override void Quantize(IList<double> data, int countIntervals)
        {
            // Empty input gets no intervals, so Borders and MX become null and Body is empty.
            _intervals = data.Count > 0 ? CreateIntervals(countIntervals, data) : new List<QuantInterval<double>>();
            Quantize(data);
        }

        /// <summary>
        /// startBounds holds n+1 ascending values for n intervals, so at least two are needed.
        /// </summary>
        public void Quantize(IList<double> data, IList<double> startBounds)
        {
            _intervals = CreateIntervals(startBounds);
            Quantize(data);
        }

        private void Quantize(IList<double> data)
        {
            _body = new ushort[data.Count];
            if (data.Count > 0)
            {
                CalcMx(data);
                for (int i = 0; i < _countIterations; i++)
                {
                    MoveBorders();
                    // CalcMx adds onto Mx and Count, so both are zeroed before each recount.
                    ClearMx();
                    CalcMx(data);
                }
            }
            IntervalsToArrays(_intervals);
            CalcBody(data, _intervals);
            _intervals = null;
        }

        /// <summary>
        /// Each value goes to the first interval whose MaxValue is at or above it. Values below the
        /// first MinValue or above the last MaxValue can occur with supplied bounds. They are left
        /// out of every mean but are still clamped into an end interval by CalcBody.
        /// </summary>
        private void CalcMx(IList<double> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i] >= _intervals[0].MinValue)
                {
                    int j = 0;
                    for (; j < _countIntervals && data[i] > _intervals[j].MaxValue; j++) ;
                    if (j < _countIntervals)
                    {
                        QuantInterval<double> interval = _intervals[j];
                        interval.Mx += data[i];
                        interval.Count++;
                    }
                }
            }

            foreach (QuantInterval<double> interval in _intervals)
            {
                if (interval.Count > 0)
                {
                    interval.Mx /= interval.Count;
                }
                else
                {
                    // E.g. an empty interval from 2 to 4 gets mean 3.
                    interval.Mx = 0.5 * (interval.MinValue + interval.MaxValue);
                }
            }
        }

        private void ClearMx()
        {
            foreach (QuantInterval<double> interval in _intervals)
            {
                interval.Count = 0;
                interval.Mx = 0;
            }
        }

        /// <summary>
        /// Means 2 and 6 put the shared border at 4. The outermost bounds never move.
        /// </summary>
        private void MoveBorders()
        {
            for (int i = 1; i < _intervals.Count; i++)
            {
                double x = (_intervals[i - 1].Mx + _intervals[i].Mx) * 0.5;
                _intervals[i].MinValue = x;
                _intervals[i - 1].MaxValue = x;
            }
        }

        private List<QuantInterval<double>> CreateIntervals(int countIntervals, IList<double> data)
        {
            double dataMax = data[0];
            double dataMin = data[0];
            for (int i = 0; i < data.Count; i++)
            {
                double item = data[i];
                if (item > dataMax)
                {
                    dataMax = item;
                }
                if (item < dataMin)
                {
                    dataMin = item;
                }
            }

            // One interval when all values are equal, otherwise at most one per value. Each
            // interval has width (max - min) / count, and the last ends exactly at max.
            _countIntervals = dataMin == dataMax ? 1 : Math.Min(data.Count, countIntervals);
            List<QuantInterval<double>> inters = new List<QuantInterval<double>>(_countIntervals);
            for (int i = 0; i < _countIntervals; i++)
            {
                inters.Add(new QuantInterval<double>());
            }

            inters[0].MinValue = dataMin;
            inters[_countIntervals - 1].MaxValue = dataMax;
            double step = (dataMax - dataMin) / _countIntervals;

            for (int i = 1; i < _countIntervals; i++)
            {
                double x = inters[i - 1].MinValue + step;
                inters[i - 1].MaxValue = x;
                inters[i].MinValue = x;
            }
            return inters;
        }

        private List<QuantInterval<double>> CreateIntervals(IList<double> startBounds)
        {
            // n+1 bounds give n intervals, and bounds[i] and bounds[i+1] enclose interval i.
            _countIntervals = startBounds.Count - 1;
            List<QuantInterval<double>> inters =
                   new List<QuantInterval<double>>(_countIntervals);
            for (int i = 0; i < _countIntervals; i++)
            {
                inters.Add(new QuantInterval<double>());
            }
            inters[0].MinValue = startBounds[0];
            inters[_countIntervals - 1].MaxValue = startBounds[_countIntervals];

            for (int i = 1; i < _countIntervals; i++)
            {
                double x = startBounds[i];
                inters[i - 1].MaxValue = x;
                inters[i].MinValue = x;
            }
            return inters;
        }
    }
}
