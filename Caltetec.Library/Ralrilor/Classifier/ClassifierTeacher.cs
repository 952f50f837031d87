/*
 * Trains a hierarchical text classifier from a categorised text base. Learn validates the input,
 * copies the category tree into the internal classifier and parses every usable text source. Each
 * parsed text feeds both the shared word statistics and the harvester of its categories. After
 * parsing, the vocabulary is pruned: rare words first, then words with low mutual information,
 * then root words no top-level category still holds. The internal classifier is then finalised and
 * the subclass builds the classifier. Failures and cancellation end up in the returned
 * ProcessingResult instead of being thrown, and Clear resets the word statistics after every run.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    public abstract class ClassifierTeacher : IClassifierTeacher, IDisposable
    {
        protected ClassifierOptions _options;
        protected ParseCollection _languageStatistics;

        /// <summary>
        /// Internal classifier that holds the category tree and one word harvester per category. A
        /// subclass must assign it before Learn is called, otherwise Learn reports an error and
        /// returns no classifier.
        /// </summary>
        protected IInternalClassifier _categories;

        /// <summary>
        /// Step counters for progress reporting. InitLearnProgress resets them, and each reported
        /// progress event advances the current step by one.
        /// </summary>
        private int _countLearnSteps;
        private int _currentLearnStep;

        /// <summary>
        /// Number of category levels, counted from the root's children, that ExcludeNotMutual
        /// visits. At the default of 0 no mutual-information pruning happens; 1 prunes only the
        /// top-level categories.
        /// </summary>
        public int LevelToDigNotMutual;
        /// <summary>
        /// Words whose score is at or below this value are removed by ExcludeNotMutual; the field
        /// defaults to 0.
        /// </summary>
        public double CutoffNotMutual;

        /// <summary>
        /// Mutual-information pruning only runs under a parent whose dictionary holds at least this
        /// many words.
        /// </summary>
        protected int MinDictionarySizeForMutual = 2000;

        /// <summary>
        /// Multiplied by a harvester's word count in the rare-word threshold of ExcludeRare; the
        /// result is bounded by RareCoefficient above and by 0.005 below.
        /// </summary>
        protected double RareCoefficientDictionary = 0.000008;
        public double RareCoefficient = 0.005;
        /// <summary>
        /// Upper limit on the document count at or below which a word counts as rare, whatever the
        /// size of the category.
        /// </summary>
        public int RareMaxCount = 4;
        public bool IsRareExcludeOn = true;

        protected ClassifierTeacher(System.Globalization.CultureInfo learnLanguage, string classifierName)
        {
            _languageStatistics = new ParseCollection(learnLanguage);
            _options = new ClassifierOptions(classifierName, learnLanguage);
            Clear();
        }

        protected abstract IClassifier GetClassifier();

        public IClassifierOptions Options
        {
            get { return _options; }
        }

        public IProcessingResult Learn(ITextsBase textBase, IEnumerable<string> globalStopWords, out IClassifier classifier)
        {
            ProcessingResult processingResult = new ProcessingResult();
            classifier = null;
            try
            {
                if (_categories == null)
                {
                    throw new InvalidOperationException("Internal classifier is not initialized");
                }

                if (textBase == null)
                {
                    throw new ArgumentNullException("textBase");
                }

                // A text base without any category or text source is rejected before any state is
                // touched.
                if (textBase.Categories == null || textBase.Categories.ToList().Count < 1)
                {
                    throw new LocalizableMessageException(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.NoCategory));
                }
                if (textBase.TextSources == null || textBase.TextSources.Count < 1)
                {
                    throw new LocalizableMessageException(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.NoTextSource));
                }

                CloneCategories(textBase);

                // The step total is an estimate. Events forwarded from the internal classifier
                // also advance the counter, so OnLearnProgressEvent caps the reported fraction at
                // 1.
                InitLearnProgress(textBase.TextSources.Count + 3 + _categories.ToList().Count);

                OnLearnProgressEvent(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.ParsingTextSourcesRequested));

                // Stop words are replaced before any source is parsed, so every source is filtered
                // by the same list.
                _languageStatistics.ReplaceStopWords(globalStopWords);

                bool success = false;

                foreach (ITextSource ts in textBase.TextSources)
                {
                    if (ts == null)
                    {
                        throw new System.Exception("Null document reference in text base.");
                    }

                    OnLearnProgressEvent(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.ParsingTextSourceRequested, ts.Name));

                    ICollection<ICategory> tsCategories = ts.Categories;
                    // A source with no category is skipped with a warning. A source in an
                    // unsupported language is skipped with no message.
                    if (tsCategories == null || tsCategories.Count < 1)
                    {
                        processingResult.Warnings.Add(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.UncategorisedText, ts.Name));
                        continue;
                    }

                    if (!_options.IsLanguageSupported(ts.MainLanguage))
                    {
                        continue;
                    }

                    // ParseAndLearn stands first in the expression so that it still runs for every
                    // source after one has already succeeded; with the operands swapped,
                    // short-circuiting would skip all later sources.
                    success = ParseAndLearn(processingResult, ts) || success;
                }

                // If no source was learned, for example because all were empty, failed to parse or
                // were uncategorised, learning ends with the same error as an empty text base.
                if (!success)
                {
                    throw new LocalizableMessageException(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.NoTextSource));
                }

                // Pruning needs document counts from the whole corpus, so it runs only after every
                // source is parsed. Finalisation and GetClassifier must come after pruning so the
                // classifier sees the reduced vocabulary.
                ReduceDimensions(processingResult);

                _categories.OnFinalizeLearning(processingResult);

                classifier = GetClassifier();
            }
            catch (LocalizableMessageException lme)
            {
                processingResult.Errors.Add(lme.LocalizableMessage);
            }
            catch (System.Exception e)
            {
                processingResult.Errors.Add(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.OtherError, e.ToString()));
            }
            finally
            {
                Clear();
            }
            return processingResult;
        }

        /// <summary>
        /// Обработчик события обучения внутреннего классификатора.
        /// </summary>
        protected void OnInternalClassifierLearnEvent(object sender, ProgressEventArgs e)
        {
            OnLearnProgressEvent(e.Message);
        }

        protected void InitLearnProgress(int countLearnSteps)
        {
            _currentLearnStep = 0;
            _countLearnSteps = countLearnSteps;
            // Forwards the internal classifier's progress messages through this teacher's event,
            // so they share the same step counter.
            _categories.LearnProgressEvent += this.OnInternalClassifierLearnEvent;
        }

        protected void OnLearnProgressEvent(ILocalizableMessage message)
        {
            // With no subscriber the counter is not advanced and cancellation is impossible.
            if (_eventLearnProgress == null)
            {
                return;
            }

            _currentLearnStep++;
            // For example, step 3 of 12 gives 0.25 and step 15 of 12 is capped at 1. A total of
            // zero or less always reports 0.
            Single progress = Math.Min(_countLearnSteps > 0 ? (Single)_currentLearnStep / _countLearnSteps : 0, 1);
            ProgressEventArgs e = new ProgressEventArgs(progress, message);
            _eventLearnProgress(this, e);
            // A handler cancels learning by setting Cancel. The exception unwinds Learn to its
            // catch block, which records a Cancelation error.
            if (e.Cancel)
            {
                throw new LocalizableMessageException(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.Cancelation));
            }
        }


        private ProgressEventHandler _eventLearnProgress;
        public event ProgressEventHandler LearnProgressEvent
        {
            add
            {
                // Subscription changes are serialised on this instance so concurrent add and
                // remove calls do not lose handlers.
                lock (this)
                {
                    _eventLearnProgress += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _eventLearnProgress -= value;
                }
            }
        }

        private ProcessingEventHandler _eventLearn;
        public event ProcessingEventHandler LearnEvent
        {
            add
            {
                lock (this)
                {
                    _eventLearn += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _eventLearn -= value;
                }
            }
        }

        protected virtual void CloneCategories(ITextsBase textBase)
        {
            // The internal classifier rebuilds its own tree from the text base's root, so learning
            // does not change the caller's categories.
            _categories.CloneCategories(textBase.Categories.Root);
        }

        protected virtual void ReduceDimensions(ProcessingResult processingResult)
        {
            OnLearnProgressEvent(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.RequestDimensionsReduction));

            // Rare words go first so the mutual-information scores are computed over the reduced
            // dictionaries. Root cleanup runs last so it sees what both passes removed.
            ExcludeRare(processingResult);

            IDictionary<int, double> logIdf = _categories.LogIdf;
            foreach (ICategory cat in _categories.Root.Subcategories)
            {
                ExcludeNotMutual(cat, logIdf, LevelToDigNotMutual);
            }

            RemoveExcludedFromRoot();
        }

        protected virtual bool ParseAndLearn(ProcessingResult processingResult, ITextSource textSource)
        {
            IList<WordItem> words = null;

            try
            {
                // A parse failure only yields a warning, and that source counts as not learned.
                words = Parser.Parse(textSource.Text);
            }
            catch (System.Exception e)
            {
                processingResult.Warnings.Add(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.ParsingFailed, textSource.Name, e.ToString()));
                return false;
            }

            bool success = false;

            // The parsed words are added to the shared language statistics, and the returned
            // harvester holds this text's own counts; a text with no counted words is reported as
            // empty.
            TextHarvester currentTextHarvester = _languageStatistics.AddParseStatistics(words);
            if (currentTextHarvester.Count > 0)
            {
                success = _categories.LearnDocument(currentTextHarvester, textSource);
            }
            else
            {
                processingResult.Warnings.Add(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.EmptyText, textSource.Name));
            }

            return success;
        }

        protected virtual void ExcludeRare(ProcessingResult processingResult)
        {
            if (!IsRareExcludeOn)
            {
                return;
            }

            ICategory root = _categories.Root;
            IList<ICategory> categories = _categories.ToList();
            // Buckets the categories by depth, with the root put in bucket zero, so each level can
            // be pruned as a whole.
            List<IList<ICategory>> levelLists = new List<IList<ICategory>>();
            levelLists.Add(new List<ICategory>());
            levelLists[0].Add(root);
            foreach (ICategory cat in categories)
            {
                int level = CategoryGeneral.GetLevel(cat);
                while (levelLists.Count <= level)
                {
                    levelLists.Add(new List<ICategory>(1));
                }
                levelLists[level].Add(cat);
            }

            // Walks from the deepest level upward, so a parent's decision on a word sees the
            // children's dictionaries after their own pruning.
            for (int i = levelLists.Count - 1; i >= 0; i--)
            {
                foreach (ICategory leveledCat in levelLists[i])
                {
                    IHarvester leveledHarvester = _categories[leveledCat];
                    // With the defaults the coefficient always comes out as 0.005. For 1000
                    // documents that gives (int)(5 + .5) = 5, limited to RareMaxCount 4. For 100
                    // documents it gives (int)(0.5 + .5) = 1.
                    int minCountRare = Math.Min((int)(leveledHarvester.CountDocuments * Math.Max(Math.Min(RareCoefficient, leveledHarvester.Count * RareCoefficientDictionary), 0.005) + .5), RareMaxCount);
                    // For 10 documents the formula gives (int)0.55 = 0, so the limit is raised to
                    // 1. A category with a single document keeps 0 and loses no words.
                    if (leveledHarvester.CountDocuments > 1 && minCountRare < 1)
                    {
                        minCountRare = 1;
                    }
                    // The keys are copied first because words are removed from the harvester
                    // inside the loop.
                    int[] hashCodes = new int[leveledHarvester.Count];
                    leveledHarvester.Keys.CopyTo(hashCodes, 0);
                    foreach (int hashCode in hashCodes)
                    {
                        if (leveledHarvester.GetCountDocuments(hashCode) <= minCountRare)
                        {
                            // A rare word is kept while any direct subcategory still has it, so a
                            // word frequent in one child is not dropped from the parent.
                            bool keepHashCode = false;
                            foreach (ICategory sub in leveledCat.Subcategories)
                            {
                                if (_categories[sub].ContainsKey(hashCode))
                                {
                                    keepHashCode = true;
                                    break;
                                }
                            }
                            if (!keepHashCode)
                            {
                                leveledHarvester.Remove(hashCode);
                            }
                        }
                    }
                }
            }

            // Shrinks the morphology data to the words left in the root's dictionary after
            // pruning.
            _languageStatistics.MorphoCollection = _languageStatistics.MorphoCollection.GetSubset(_categories[_categories.Root].Keys);
        }

        protected virtual void ExcludeNotMutual(ICategory category, IDictionary<int, double> logIdf, int levelToDig)
        {
            // Each recursive call lowers levelToDig, so the recursion ends once it reaches zero.
            if (levelToDig > 0)
            {
                ICategory parent = category.Owner;
                IHarvester categoryHarvester = _categories[category];
                IHarvester parentHarvester = _categories[parent];

                // Pruning needs a parent with more than one child, at least
                // MinDictionarySizeForMutual words and more documents than this category, and both
                // sides must hold documents.
                if (parentHarvester != null && parent != null && categoryHarvester != null
                    && parent.Subcategories.Count > 1 && categoryHarvester.CountDocuments > 0 && parentHarvester.CountDocuments > 0
                    && parentHarvester.Count >= MinDictionarySizeForMutual
                    && categoryHarvester.CountDocuments < parentHarvester.CountDocuments)
                {
                    double parentCountDocuments = parentHarvester.CountDocuments;
                    double ratioChild2Parent = categoryHarvester.CountDocuments / parentCountDocuments;
                    int[] hashCodes = new int[categoryHarvester.Count];
                    categoryHarvester.Keys.CopyTo(hashCodes, 0);
                    CategoryDictionary hierarchy = CategoryGeneral.Hierarchy(category);
                    foreach (int hashCode in hashCodes)
                    {
                        double countDocsInChild = categoryHarvester.GetCountDocuments(hashCode) / parentCountDocuments;
                        double countDocsInParent = parentHarvester.GetCountDocuments(hashCode) / parentCountDocuments;
                        // The score is pChild times ln((dChild / dParent) / ratio). For example,
                        // with 100 parent and 20 child documents and a word in 10 child and 12
                        // parent documents: 0.1 * ln(0.1 / 0.12 / 0.2) = 0.1 * ln(4.167), about
                        // 0.143.
                        double mutual = countDocsInChild * Math.Log(countDocsInChild / countDocsInParent / ratioChild2Parent);
                        double idfG = logIdf.ContainsKey(hashCode) ? logIdf[hashCode] : 0;
                        // A word missing from logIdf gets idfG 0, so the minimum is at most 0 and
                        // the word is removed whenever CutoffNotMutual is 0 or more. A negative
                        // score (the word is rarer in the child than expected) is always removed
                        // at the default cutoff.
                        if (Math.Min(mutual, mutual * idfG) <= CutoffNotMutual)
                        {
                            categoryHarvester.Remove(hashCode);
                            // The word is also removed from every category that
                            // CategoryGeneral.Hierarchy returns for this category, so they stay
                            // consistent with it.
                            foreach (ICategory fellow in hierarchy)
                            {
                                IHarvester fellowHarvester = _categories[fellow];
                                if (fellowHarvester != null)
                                {
                                    fellowHarvester.Remove(hashCode);
                                }
                            }
                        }
                    }
                }

                // Children are visited only after this category's own pruning is done, and only
                // while more levels remain.
                if (levelToDig > 1)
                {
                    foreach (ICategory childCategory in category.Subcategories)
                    {
                        ExcludeNotMutual(childCategory, logIdf, levelToDig - 1);
                    }
                }
            }
        }

        protected virtual void RemoveExcludedFromRoot()
        {
            IHarvester rootHarvester = _categories[_categories.Root];

            if (rootHarvester != null)
            {
                List<IHarvester> harvesters = new List<IHarvester>();
                foreach (ICategory cat in _categories.Root.Subcategories)
                {
                    IHarvester har = _categories[cat];
                    if (har != null)
                    {
                        harvesters.Add(har);
                    }
                }

                // Drops every root word that no top-level category still holds after the two
                // pruning passes.
                int[] hashCodes = new int[rootHarvester.Count];
                rootHarvester.Keys.CopyTo(hashCodes, 0);
                foreach (int hashCode in hashCodes)
                {
                    bool deleteHashCode = true;
                    foreach (IHarvester har in harvesters)
                    {
                        if (har.ContainsKey(hashCode))
                        {
                            deleteHashCode = false;
                            break;
                        }
                    }
                    if (deleteHashCode)
                    {
                        rootHarvester.Remove(hashCode);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Called both from the constructor and after every Learn, so each run starts with empty
        /// statistics in the same language.
        /// </summary>
        protected virtual void Clear()
        {
            // the classifier given out keeps the dictionary it was taught with
            _languageStatistics = new ParseCollection(_languageStatistics.MorphoCollection.Language);
        }
    }
}
