/*
 * Base for scalar quantizers that map each input value to an interval index. A subclass's Quantize
 * builds its interval list, allocates _body, then calls IntervalsToArrays and CalcBody to publish
 * borders, per-interval means and per-value indices through the read-only properties. DeQuantize
 * later replaces each index by its interval's mean.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Algorithm
{
    public abstract class AbstractQuantizer<TData> : IQuantizer<TData, ushort>
        where TData : IComparable, IComparable<TData>, IEquatable<TData>
    {
        protected ushort[] _body;
        protected TData[] _borders;
        protected TData[] _mx;
        protected int _countIntervals;

        public abstract void Quantize(IList<TData> data, int countIntervals);

        public TData[] DeQuantize()
        {
            if (_body == null)
            {
                return null;
            }
            TData[] result = new TData[_body.Length];
            for (int i = 0; i < _body.Length; i++)
            {
                result[i] = _mx[_body[i]];
            }
            return result;
        }

        public ushort[] Body
        {
            get { return _body; }
        }

        public TData[] Borders
        {
            get { return _borders; }
        }

        public TData[] MX
        {
            get { return _mx; }
        }

        public int CountIntervals
        {
            get { return _countIntervals; }
        }

        /// <summary>
        /// A linear scan picks the first interval whose MaxValue is at or above the value. Values
        /// above every interval are clamped to the last one, and values below the first land in
        /// interval 0. _body must already have data.Count slots.
        /// </summary>
        protected void CalcBody(IList<TData> data, IList<QuantInterval<TData>> intervals)
        {
            for (int i = 0; i < data.Count; i++)
            {
                ushort x = 0;
                while (x < intervals.Count && data[i].CompareTo(intervals[x].MaxValue) > 0)
                {
                    x++;
                }
                _body[i] = Math.Min(x, (ushort)(intervals.Count - 1));// checking upper bound
            }
        }

        protected void IntervalsToArrays(IList<QuantInterval<TData>> intervals)
        {
            if (intervals != null && intervals.Count > 0)
            {
                // Borders holds each interval's MinValue plus the last MaxValue, so n intervals
                // give n+1 borders. A null or empty list nulls both arrays.
                _borders = new TData[intervals.Count + 1];
                _mx = new TData[intervals.Count];
                int i = 0;
                for (; i < intervals.Count; i++)
                {
                    _borders[i] = intervals[i].MinValue;
                    _mx[i] = intervals[i].Mx;
                }
                _borders[i] = intervals[i - 1].MaxValue;
            }
            else
            {
                _borders = null;
                _mx = null;
            }
        }
    }
}
