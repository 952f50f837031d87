/*
 * Pairs a language index with a weight and orders such pairs by descending weight, through the
 * struct's CompareTo or the separate comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ralrilor.NaturalTextParsing
{
	public struct WeightedLanguage : IComparable<WeightedLanguage>
	{
		public int Language;
		public long Weight;

		public int CompareTo(WeightedLanguage other)
		{
			// With this weight 9 and other weight 5, Math.Sign(5 - 9) = -1, so 9 sorts first and
			// Array.Sort leaves the heaviest at index 0.
			return Math.Sign(other.Weight - Weight);
		}
	}

	internal class WeightedLanguageSorter : IComparer<WeightedLanguage>
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			WeightedLanguage wx = (WeightedLanguage)x;
			WeightedLanguage wy = (WeightedLanguage)y;
			return Math.Sign(wy.Weight - wx.Weight);
		}
		#endregion

		#region IComparer<WeightedLanguage> Members

		public int Compare(WeightedLanguage x, WeightedLanguage y)
		{
			return Math.Sign(y.Weight - x.Weight);
		}
		#endregion
	}
}
