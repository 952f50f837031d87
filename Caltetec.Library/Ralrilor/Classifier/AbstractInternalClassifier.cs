/*
 * Defines the contract for a classifier core, and an abstract base that keeps its own category
 * tree and a flat lookup of that tree's nodes. The model itself (document vectors, learning,
 * classification and IDF weights) is left to subclasses. CloneCategories or ConstructHierarchy
 * must run before AddCategory, ToList or FindWithinTree, because those read _root and _hierarchy.
 * To report learning progress, a subclass calls InitLearnProgress with a step count and then
 * OnLearnProgressEvent once per step. A subscriber can cancel, and that surfaces as an exception.
 * After deserialization the unserialized lookup is rebuilt from the root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ralrilor.Common;
using LocalizableMessageException = Ralrilor.Classifier.LocalizableMessageException;

namespace Ralrilor.Classifier
{
    #region IInternalClassifier
    public interface IInternalClassifier : ICategories
    {
        void CloneCategories(ICategory rootToCopy);

        ICollection<ICategory> Classify(IDictionary<int, double> document,
            ICollection<ICategory> candidates, SingleProcessedData processedData);

        IDictionary<int, double> MakeDocumentForClassification(TextHarvester parseResult);

        bool LearnDocument(TextHarvester parseResult, ITextSource textSource);

        Common.IHarvester this[ICategory category] { get; }

        void OnFinalizeLearning(IProcessingResult processingResult);

        bool IsLearned { get; }

        IDictionary<int, double> LogIdf { get; }

        /// <summary>
        /// Использует имя категории как ключ в категоризаторе.
        /// При этом , чтобы найти категорию внутри представляем её имя как путь
        /// от корня категорий,
        /// </summary>
        /// <param name="category"></param>
        /// <param name="lexemeCollection"></param>
        /// <returns></returns>
        string CategoryToString(ICategory category, MorphoCollection lexemeCollection);

        void AddCategory(ICategory parent, ICategory childToCopy);

        event ProgressEventHandler LearnProgressEvent;
    }

    #endregion

    #region AbstractInternalClassifier

    /// <summary>
    /// Algorithmical classifier core, no GUI involved
    /// </summary>
    [Serializable]
    public abstract class AbstractInternalClassifier : IInternalClassifier
    {
        protected AbstractInternalClassifier()
        {
        }

        /// <summary>
        /// Клонирует структуру категорий
        /// </summary>
        /// <param name="rootToCopy"></param>
        public virtual void CloneCategories(ICategory rootToCopy)
        {
            // A new category structure discards earlier learning, so IsLearned reports false until
            // a subclass sets _isLearned again.
            _isLearned = false;
            ConstructHierarchy(rootToCopy);
        }

        protected void ConstructHierarchy(ICategory rootToCopy)
        {
            _root = rootToCopy;
            // The lookup used by FindWithinTree and ToList is rebuilt from the new root.
            _hierarchy = CategoryGeneral.Hierarchy(_root);
        }

        public virtual bool IsLearned
        {
            // True only when learning has been flagged and both the tree and its lookup exist.
            get { return _isLearned && (_root != null) && (_hierarchy != null); }
        }

        public virtual string CategoryToString(ICategory category, MorphoCollection lexemeCollection)
        {
            // The category is resolved to this classifier's own node, either by the root's name or
            // through the lookup. The lexemeCollection argument is not read, and a null or
            // unresolved category gives an empty string.
            ICategory cat = FindWithinTree(category);
            if (cat != null)
            {
                return cat.ToString();
            }
            return "";
        }

        public virtual void AddCategory(ICategory parent, ICategory childToCopy)
        {
            // The checks run in this order: a tree must exist, the parent must be non-null and
            // resolvable in this tree, and only then is the child checked for null.
            if (_root == null)
            {
                throw new InvalidOperationException("Categories structure is not constructed yet.");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            ICategory parentWithin = FindWithinTree(parent);
            if (parentWithin == null)
            {
                throw new ArgumentException("Category must exist within current tree scope", "parent");
            }
            if (childToCopy == null)
            {
                throw new ArgumentNullException("childToCopy");
            }
            parentWithin.Subcategories.Add(childToCopy);
            // The child is found again by name among the parent's subcategories, and the first
            // name match is what gets registered in the lookup.
            ICategory childWithin = null;
            foreach (ICategory sc in parentWithin.Subcategories)
            {
                if (sc.Name == childToCopy.Name)
                {
                    childWithin = sc;
                    break;
                }
            }
            _hierarchy.Add(childWithin);
        }

        /// <summary>
        /// The delegate and step counters are not serialized, so subscribers and progress state do
        /// not survive a round trip.
        /// </summary>
        [NonSerialized]
        private ProgressEventHandler _learnProgressEvent;
        [NonSerialized]
        private int _currentLearnStep;
        [NonSerialized]
        private int _countLearnStep;
        /// <summary>
        /// The custom add and remove accessors lock on the instance while changing the delegate.
        /// </summary>
        public event ProgressEventHandler LearnProgressEvent
        {
            add
            {
                lock(this) _learnProgressEvent += value;
            }
            remove
            {
                lock(this) _learnProgressEvent -= value;
            }
        }

        #region Classification Model
        public abstract ICollection<ICategory> Classify(IDictionary<int, double> document,
            ICollection<ICategory> candidates, SingleProcessedData processedData);

        public abstract IDictionary<int,double> MakeDocumentForClassification(TextHarvester parseResult);

        public abstract bool LearnDocument(TextHarvester parseResult, ITextSource textSource);

        public abstract IHarvester this[ICategory category] { get; }

        public abstract void OnFinalizeLearning(IProcessingResult processingResult);

        public abstract IDictionary<int, double> LogIdf { get; }

        #endregion


        #region Classifier categories
        /// <summary>
        /// Ссылка на корень категорий для категоризатора
        /// </summary>
        private ICategory _root;

        [NonSerialized]
        protected CategoryDictionary _hierarchy;

        protected bool _isLearned = false;

        public virtual ICategory Root
        {
            get { return _root; }
        }

        /// <summary>
        /// Needs a constructed or deserialized tree, since it reads the lookup directly.
        /// </summary>
        public virtual IList<ICategory> ToList()
        {
            return _hierarchy.ToList();
        }

        /// <summary>
        /// A null category gives null. The root is matched by name before the lookup is consulted,
        /// so this needs _root to be set.
        /// </summary>
        protected virtual ICategory FindWithinTree(ICategory category)
        {
            if (category == null)
            {
                return null;
            }
            if (category.Name == _root.Name)
            {
                return _root;
            }
            return _hierarchy[category];
        }
        #endregion

        #region Progress Events
        protected virtual void OnLearnProgressEvent(Common.ILocalizableMessage message)
        {
            if (_learnProgressEvent != null)
            {
                float portion = 0;
                // For example, after InitLearnProgress(4) the calls report 0.25, 0.5, 0.75 and
                // 1.0, and any further calls report 0. With a count of 0, every call reports 0.
                if (_countLearnStep > _currentLearnStep && _countLearnStep > 0)
                {
                    _currentLearnStep++;
                    portion = ((float)_currentLearnStep) / _countLearnStep;
                }
                ProgressEventArgs args = new ProgressEventArgs(portion, message);
                _learnProgressEvent(this, args);
                // Cancellation stops learning by throwing from inside the subclass's learning
                // loop, carrying the stopped message.
                if (args.Cancel)
                {
                    throw new LocalizableMessageException(ProcessingMessage.FormMessage(ProcessingMessage.MessageID.MSG_STOPPED));
                }
            }
        }
        /// <summary>
        /// Must be called before a run of OnLearnProgressEvent calls, so the portions count from
        /// zero against the new total.
        /// </summary>
        protected virtual void InitLearnProgress(int countLearnStep)
        {
            _currentLearnStep = 0;
            _countLearnStep = countLearnStep;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// _hierarchy is not serialized, so it is rebuilt from the serialized _root, covering
        /// whatever nodes are reachable from it.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            _hierarchy = CategoryGeneral.Hierarchy(_root);
        }
        #endregion

    }
    #endregion
}
