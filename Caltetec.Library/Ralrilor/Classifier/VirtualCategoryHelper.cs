using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Methods of integrated work with virtual categories.
    /// </summary>
    public static class VirtualCategoryMethods
    {
        /// <summary>
        /// Converts weight of the cat distributing it over the references of the category.
        /// If the cat is not virtual, the weight is added to it.
        /// In case of recursive references, iterates via the search tree.
        /// </summary>
        /// <param name="cat">Source category with the weight.</param>
        /// <param name="weight">Weight of the category.</param>
        /// <param name="weightedList">Collection of receipts - category with the added weights.</param>
        public static void ReassignToReferences(List<WeightedCategory> weightedList, ICategory cat, double weight)
        {
            if (weightedList == null)
            {
                throw new ArgumentNullException("weightedList");
            }

            if (cat == null)
            {
                throw new ArgumentNullException("cat");
            }

            // Virtual means implementing IVirtualCategory with at least one reference. An empty
            // reference list is treated as an ordinary category that keeps the weight itself.
            if (IsVirtual(cat))
            {
                // A zero or negative weight on a virtual category is dropped entirely.
                if (weight > 0)
                {
                    IVirtualCategory vc = (IVirtualCategory)cat;
                    // IsVirtual guarantees Count > 0. Example: 0.9 over 3 references gives 0.3
                    // each, split further inside nested virtual references.
                    double newWeight = weight / vc.References.Count;
                    foreach (ICategory child in vc.References)
                    {
                        if (IsVirtual(child))
                        {
                            VirtualCategoryMethods.ReassignToReferences(weightedList, child, newWeight);
                        }
                        else
                        {
                            VirtualCategoryMethods.AddWeight(weightedList, child, newWeight);
                        }
                    }
                }
            }
            else
            {
                VirtualCategoryMethods.AddWeight(weightedList, cat, weight);
            }
        }

        private static void AddWeight(List<WeightedCategory> weightedList, ICategory category, double weight)
        {
            // An existing entry for the category is increased instead of duplicated. A category
            // reached through several references therefore accumulates the sum.
            WeightedCategory wc = CategoryGeneral.Find(category, weightedList.ToArray()) as WeightedCategory;
            if (wc == null)
            {
                weightedList.Add(new WeightedCategory(category, weight, true));
            }
            else
            {
                wc.DoubleWeight += weight;
            }
        }

        public static bool IsVirtual(ICategory node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node is IVirtualCategory)
            {
                IVirtualCategory virtualNode = node as IVirtualCategory;
                return virtualNode.References.Count > 0;
            }
            return false;
        }
    }
}
