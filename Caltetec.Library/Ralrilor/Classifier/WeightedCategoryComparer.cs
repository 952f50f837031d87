/*
 * Orders weighted categories by Weight, one comparer ascending and one descending, each turning
 * the float difference into -1, 0 or 1 with Math.Sign.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier
{
    /// <summary>Сортировка по возрастанию по полю Weight</summary>
    public class WeightedCategoryComparerAsc : IComparer<IWeightedCategory>
    {
        int IComparer<IWeightedCategory>.Compare(IWeightedCategory x, IWeightedCategory y)
        {
            // Example: weights 0.3 and 0.7 give -0.4, so Sign returns -1 and x sorts before y.
            return Math.Sign(x.Weight - y.Weight);
        }
    }

    /// <summary>Сортировка по убыванию по полю Weight</summary>
    public class WeightedCategoryComparerDes : IComparer<IWeightedCategory>
    {
        int IComparer<IWeightedCategory>.Compare(IWeightedCategory x, IWeightedCategory y)
        {
            // The operands are swapped, so heavier categories sort first.
            return Math.Sign(y.Weight - x.Weight);
        }
    }
}
