/*
 * Extends the stream-backed classifier with a separate tree of categories shown to callers and
 * with level-by-level classification that can pass weight through virtual categories. When the
 * visible tree exists, Categories returns it and classification results are limited to its
 * members. Save and Load add a flag and that tree after the base data. LevelClassification
 * classifies one tree level at a time, renormalises weights per parent and keeps only the
 * categories that stand out. Those categories become the parents for the next level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    [Serializable()]
    public abstract class ExternalVirtualClassifier : ExternalClassifier
    {
        /// <summary>
        /// Tree of categories exposed to callers in place of the internal one; it is used only
        /// while both this field and the next are set.
        /// </summary>
        protected ICategories _nativeCategories;
        protected NamedNode _nativeRoot;

        protected ExternalVirtualClassifier() { }

        protected ExternalVirtualClassifier(Stream stream)
            : base(stream)
        {
        }

        protected ExternalVirtualClassifier(IInternalClassifier categories, ParseCollection languageStatistics, ClassifierOptions options, ICategory nativeRoot)
            : base(categories, languageStatistics, options)
        {
            // The given root is copied into a NamedNode, and the exposed tree is built on that
            // copy.
            _nativeRoot = new NamedNode(nativeRoot);
            _nativeCategories = new NamedTree(_nativeRoot);
        }

        public override ICategories Categories
        {
            get
            {
                if ((_nativeCategories != null) && (_nativeRoot != null))
                {
                    return _nativeCategories;
                }
                return base.Categories;
            }
        }

        protected override void Load(Stream stream)
        {
            base.Load(stream);
            BinaryReader reader = new BinaryReader(stream);
            // A boolean written by Save tells whether a visible tree follows the base data.
            bool created = reader.ReadBoolean();
            if (created)
            {
                _nativeRoot = new NamedNode(stream);
                _nativeCategories = new NamedTree(_nativeRoot);
            }
        }

        /// <summary>
        /// Saves all content of the classification system into a stream.
        /// </summary>
        /// <param name="stream">Stream that will be used for writing the classification system to.</param>
        public override void Save(System.IO.Stream stream)
        {
            base.Save(stream);
            BinaryWriter writer = new BinaryWriter(stream);
            bool created = (_nativeCategories != null && _nativeRoot != null);
            writer.Write(created);
            if (created)
            {
                _nativeRoot.Save(stream);
            }
        }

        protected void LevelClassification(IDictionary<int, double> document, SingleProcessedData processedData)
        {
            // Starts at the internal root, then repeatedly replaces the list with the categories
            // detected at the next level; the loop ends when a level detects none.
            List<ICategory> categoryList = new List<ICategory>(1);
            categoryList.Add(_categories.Root);
            while (categoryList.Count > 0)
            {
                List<WeightedCategory> virtualList = new List<WeightedCategory>();
                foreach (ICategory cat in categoryList)
                {
                    if (cat.Subcategories.Count > 0)
                    {
                        SingleProcessedData subProcessedData = new SingleProcessedData();
                        _categories.Classify(document, cat.Subcategories, subProcessedData);

                        // UncategorisedText from a sublevel is tolerated here, while any other
                        // problem aborts the whole classification.
                        if (subProcessedData.ProblemType != ProblemType.None && subProcessedData.ProblemType != ProblemType.UncategorisedText)
                        {
                            throw new ProblemTypeException(subProcessedData.ProblemType);
                        }
                        Single countTotalWeights = 0;
                        foreach (IWeightedCategory wc in subProcessedData.WeightedCategories)
                        {
                            countTotalWeights += wc.Weight;
                        }

                        if (countTotalWeights > 0)
                        {
                            // The number of weight slots is the subcategory count clamped to 7–15.
                            // A share is kept only if it rounds to at least one slot; for example,
                            // with 7 slots a share must be at least 1/14.
                            int countMaxWeight = Math.Min(Math.Max(7, subProcessedData.WeightedCategories.Count), 15);
                            foreach (IWeightedCategory wc in subProcessedData.WeightedCategories)
                            {
                                double d = wc.Weight / countTotalWeights;
                                int classes = (int)(d * countMaxWeight + .5);
                                // A share that rounds to no slot is passed on with weight 0.
                                // Virtual categories spread their weight over their references, so
                                // the result can name categories outside the classified branch.
                                VirtualCategoryMethods.ReassignToReferences(virtualList, wc.Category, (classes > 0) ? d : 0);
                            }
                        }
                    }
                }

                List<ICategory> newCategoryList = new List<ICategory>(virtualList.Count);
                foreach (ICategory owner in categoryList)
                {
                    List<WeightedCategory> subList = new List<WeightedCategory>(virtualList.Count);
                    double subSumWeights = 0;
                    foreach (WeightedCategory w in virtualList)
                    {
                        // Weighted categories are grouped by their owner's name, not by reference.
                        // An entry whose owner matches no category of this level is dropped.
                        if (w.Category.Owner.Name == owner.Name)
                        {
                            subList.Add(w);
                            subSumWeights += w.DoubleWeight;
                        }
                    }

                    if (subSumWeights > 0)
                    {
                        double maxWeight = 0;
                        int minClasses = 2;
                        // From here, for example, shares 0.6, 0.3 and 0.1 over 7 slots give 4, 2
                        // and 1 slots. The largest count, 4, becomes the bar, and the threshold is
                        // 0.6 - 0.25/7, about 0.564.
                        int countMaxWeight = Math.Min(Math.Max(7, subList.Count), 15);
                        double sumSq = 0;
                        foreach (WeightedCategory w in subList)
                        {
                            w.DoubleWeight = w.DoubleWeight / subSumWeights;
                            int classes = (int)(w.DoubleWeight * countMaxWeight + .5);
                            if (classes < 1)
                            {
                                w.DoubleWeight = 0;
                            }
                            else
                            {
                                sumSq += w.DoubleWeight * w.DoubleWeight;
                            }
                            // Despite its name, this holds the largest slot count seen, starting
                            // at 2.
                            minClasses = Math.Max(classes, minClasses);
                            maxWeight = Math.Max(maxWeight, w.DoubleWeight);
                        }
                        sumSq = Math.Sqrt(sumSq);
                        if (sumSq > 0)
                        {
                            double thresh = maxWeight - .25 / countMaxWeight;
                            int countUsed = subList.Count;
                            foreach (WeightedCategory w in subList)
                            {
                                int classes = (int)(w.DoubleWeight * countMaxWeight + .5);
                                w.IsDetected = true;
                                if (classes < minClasses)
                                {
                                    // A category below the largest slot count is dropped when that
                                    // count is at most 2 or its weight is under the threshold. In
                                    // the example, only 0.6 stays detected.
                                    if (minClasses <= 2 || (minClasses > 2 && (w.DoubleWeight < thresh)))
                                    {
                                        w.IsDetected = false;
                                        countUsed--;
                                    }
                                }
                                // Weights are then scaled by their Euclidean norm; in the example
                                // 0.6 / sqrt(0.46) is about 0.885.
                                w.DoubleWeight = w.DoubleWeight / sumSq;
                            }

                            // When every one of several siblings is detected, none stands out, so
                            // the text is flagged uncategorised although all of them still
                            // descend.
                            if ((countUsed == subList.Count) && (countUsed > 1))
                            {
                                processedData.ProblemType = ProblemType.UncategorisedText;
                            }
                            else if (countUsed < 1)
                            {
                                // When none is detected, the text is flagged uncategorised, and
                                // only a category holding at least 0.51 of the scaled weight is
                                // kept as detected.
                                processedData.ProblemType = ProblemType.UncategorisedText;
                                foreach (WeightedCategory w in subList)
                                {
                                    if (w.DoubleWeight >= 0.51)
                                    {
                                        w.IsDetected = true;
                                    }
                                }
                            }

                            foreach (WeightedCategory w in subList)
                            {
                                // Every weighted sibling is reported, but only the detected ones
                                // are searched at the next level.
                                processedData.WeightedCategories.Add(w);
                                if (w.IsDetected)
                                {
                                    newCategoryList.Add(w);
                                }
                            }
                        }
                        else
                        {
                            processedData.ProblemType = ProblemType.UncategorisedText;
                        }
                    }
                }

                categoryList = newCategoryList;
            }
        }

        protected override void CompleteClassification(IDictionary<int, double> document, SingleProcessedData processedData)
        {
            LevelClassification(document, processedData);

            if (processedData != null && processedData.WeightedCategories != null)
            {
                CategoryDictionary nativeHierarchy = CategoryGeneral.Hierarchy(this.Categories.Root);
                // Iterates over a copy because entries are removed from the original list. Results
                // not found in the hierarchy of Categories.Root, which is the visible tree when
                // one exists, are removed.
                List<IWeightedCategory> deviant = new List<IWeightedCategory>(processedData.WeightedCategories);
                foreach (IWeightedCategory wc in deviant)
                {
                    if (!nativeHierarchy.Contains(wc.Category))
                    {
                        processedData.WeightedCategories.Remove(wc);
                    }
                }
            }
        }
    }
}
