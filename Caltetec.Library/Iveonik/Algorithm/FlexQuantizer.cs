/*
 * Quantizes doubles by iterative refinement on a sorted copy of the input. Equal-width starting
 * intervals alternately take the mean of the values they hold and move their borders halfway
 * between neighboring means. An empty interval is replaced by splitting the interval with the
 * largest squared error, which keeps the count. Iteration stops after the set count, at zero
 * error, or when that largest error stops changing past the minimum iterations. Intervals still
 * empty are then removed before the base class builds its arrays and body.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Algorithm
{
    public class FlexQuantizer : AbstractQuantizer<double>
    {
        /// <summary>
        /// Double.Epsilon is the smallest positive double, so the tests against it hold only for an
        /// error of exactly zero or an error that is exactly unchanged.
        /// </summary>
        private const double _errorEpsilon = Double.Epsilon;
        private int _countIterations;
        private int _minIterations;
        private double[] _data;
        private List<QuantInterval<double>> _intervals;

        /// <summary>
        /// Passing one count makes the minimum equal the maximum, so the unchanged-error stop never
        /// fires.
        /// </summary>
        public FlexQuantizer(int countIterations):
            this(countIterations, countIterations)
        { }

        public FlexQuantizer(int countIterations, int minIterations)
        {
            _countIterations = countIterations;
            _minIterations = minIterations;
        }

        public override void Quantize(IList<double> data, int countIntervals)
        {
            _body = new ushort[data.Count];
            if (data.Count == 0)
            {
                return;
            }
            _data = new double[data.Count];
            data.CopyTo(_data, 0);
            // Sorting gives every interval a contiguous run of _data, which the CalcMx overloads
            // walk with one shared index.
            Array.Sort(_data);
            _intervals = CreateIntervals(countIntervals);
            // Null when every interval's error is zero, in which case no refinement is tried.
            QuantInterval<double> erInter = CalcMx();
            if (erInter != null)
            {
                double erPrev = erInter.Error;
                for (int k = 0; k < _countIterations; k++)
                {
                    MoveBorders();
                    erInter = CalcMx();
                    if (erInter == null)
                    {
                        break;
                    }
                    double er = erInter.Error;
                    if (er < _errorEpsilon)
                    {
                        break;
                    }
                    // After a successful split the borders are moved again so neighbors adapt to
                    // the new pair. The convergence test is skipped for that pass.
                    if (ReplaceEmptyInterval(erInter))
                    {
                        MoveBorders();
                    }
                    else if (k > _minIterations && Math.Abs(erPrev - er) < _errorEpsilon)
                    {
                        break;
                    }
                    erPrev = er;
                }
            }
            
            RemoveEmpty();
            IntervalsToArrays(_intervals);
            CalcBody(data, _intervals);
            _intervals = null;
            _data = null;
        }

        /// <summary>
        /// Splits errorInterval at the larger of its mean and its first value, so the left half
        /// holds at least that value. Only if both halves get values does it remove the last empty
        /// interval, stretch that interval's neighbors to its Mx, and put the pair where
        /// errorInterval stood.
        /// </summary>
        private bool ReplaceEmptyInterval(QuantInterval<double> errorInterval)
        {
            int i = _intervals.Count - 1;
            for (; i >= 0 && _intervals[i].Count > 0; i--);
            if (i < 0)
            {
                return false;
            }

            QuantInterval<double> newLeft = new QuantInterval<double>();
            QuantInterval<double> newRight = new QuantInterval<double>();
            int index = errorInterval.Start;

            newLeft.MinValue = errorInterval.MinValue;
            newLeft.MaxValue = Math.Max(errorInterval.Mx, _data[errorInterval.Start]);
            newRight.MinValue = newLeft.MaxValue;
            newRight.MaxValue = errorInterval.MaxValue;

            CalcMx(ref index, newLeft);
            CalcMx(ref index, newRight);

            if (newRight.Count > 0 && newLeft.Count > 0)
            {
                if (i > 0)
                {
                    _intervals[i - 1].MaxValue = _intervals[i].Mx;
                }
                if (i < _intervals.Count - 1)
                {
                    _intervals[i + 1].MinValue = _intervals[i].Mx;
                }
                _intervals.RemoveAt(i);
                int indexEr = _intervals.IndexOf(errorInterval);
                _intervals.Remove(errorInterval);
                _intervals.Insert(indexEr, newRight);
                _intervals.Insert(indexEr, newLeft);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each inner border becomes the average of the two adjacent means, e.g. means 2 and 6 give
        /// a border at 4. The outer MinValue and MaxValue stay fixed.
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

        private void RemoveEmpty()
        {
            // Iterates a copy so that removing from _intervals does not shift the loop index. Each
            // empty interval's range passes to its neighbors, split at its Mx.
            List<QuantInterval<double>> intervals = new List<QuantInterval<double>>(_intervals);
            for (int i = 0; i < intervals.Count; i++)
            {
                QuantInterval<double> interval = intervals[i];
                if (intervals[i].Count < 1)
                {
                    if (i > 0)
                    {
                        intervals[i - 1].MaxValue = interval.Mx;
                    }
                    if (i < intervals.Count - 1)
                    {
                        intervals[i + 1].MinValue = interval.Mx;
                    }
                    _intervals.Remove(interval);
                }
            }
            _countIntervals = _intervals.Count;
        }

        private List<QuantInterval<double>> CreateIntervals(int countIntervals)
        {
            double dataMax = _data[_data.Length - 1];
            double dataMin = _data[0];

            // All-equal data gets one interval, and there are never more intervals than values.
            // E.g. min 0, max 10 and 4 intervals give step 2.5 and borders 0, 2.5, 5, 7.5, with
            // the last MaxValue set to exactly 10.
            _countIntervals = dataMin == dataMax ? 1 : Math.Min(_data.Length, countIntervals);
            List<QuantInterval<double>> intervals = new List<QuantInterval<double>>(_countIntervals);
            for (int i = 0; i < _countIntervals; i++)
            {
                intervals.Add(new QuantInterval<double>());
            }

            intervals[0].MinValue = dataMin;
            intervals[_countIntervals - 1].MaxValue = dataMax;
            double step = (dataMax - dataMin) / _countIntervals;

            for (int i = 1; i < _countIntervals; i++)
            {
                double x = intervals[i - 1].MinValue + step;
                intervals[i - 1].MaxValue = x;
                intervals[i].MinValue = x;
            }
            return intervals;
        }

        /// <summary>
        /// Sweeps the intervals in order with one index, so each sorted value counts toward the
        /// first interval whose MaxValue covers it. Squared error is summed only for non-empty
        /// intervals of positive width. Ties go to the interval with more values.
        /// </summary>
        private QuantInterval<double> CalcMx()
        {
            int index = 0;
            QuantInterval<double> erInter = null;
            foreach (QuantInterval<double> interval in _intervals)
            {
                CalcMx(ref index, interval);

                if (interval.Count > 0 && interval.MaxValue > interval.MinValue)
                {
                    for (int i = interval.Start; i < interval.End; i++)
                    {
                        double x = interval.Mx - _data[i];
                        interval.Error += x * x;
                    }

                    if (interval.Error > 0)
                    {
                        if (erInter == null)
                        {
                            erInter = interval;
                        }
                        else if (interval.Error > erInter.Error ||
                            (interval.Error == erInter.Error && interval.Count > erInter.Count))
                        {
                            erInter = interval;
                        }
                    }
                }
            }
            return erInter;
        }

        private void CalcMx(ref int index, QuantInterval<double> interval)
        {
            interval.Error = 0;
            interval.Start = index;
            interval.Mx = 0;
            interval.Count = 0;
            while (index < _data.Length && _data[index] <= interval.MaxValue)
            {
                interval.Mx += _data[index++];
                interval.Count++;
            }
            if (interval.Count > 0)
            {
                if (interval.Count > 1)
                {
                    interval.Mx /= interval.Count;
                }
            }
            else
            {
                // An empty interval gets the midpoint of the sorted values on either side of
                // Start, clamped to the array ends. For example, neighbors 4 and 6 give Mx 5.
                int leftIndex = interval.Start > 0 ? interval.Start - 1 : 0;
                int rightIndex = interval.Start < _data.Length ? interval.Start : _data.Length - 1;
                interval.Mx = 0.5 * (_data[leftIndex] + _data[rightIndex]);
            }
        }
    }
}
