/*
 * Learns and applies probabilistic TF-IDF weights over a category tree. LearnDocument adds each
 * text to the root harvester and to the positive harvesters of its matching categories.
 * OnFinalizeLearning computes LogIdf and then walks the tree top-down. For each child it sets a
 * word weight: the positive count divided by the parent's document count, normalised so that
 * siblings' weights for each word add up to 1. MakeDocumentForClassification turns a text into
 * relative word frequencies, and Classify scores candidates by a dot product with their vectors.
 * Save and the stream constructor write and read the learned flag and the root tree in the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ralrilor.Common;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Probabilistic TF-IDF algorithm
	/// </summary>
	[Serializable]
	class PrTFIDFInternalClassifier : AbstractInternalClassifier, IStreamSerializable
	{
		#region Data

		/// <summary>
		/// Root of categories hierarchy
		/// </summary>
		PrTFIDFRootCategory _root;

		/// <summary>
		/// Clear extra Harvesters during fin. learning, 
		/// </summary>
		bool _clearHarvesterAuto = true;

		#endregion

        #region Constructors
        // ----------------------------------------------
        public PrTFIDFInternalClassifier()
		{
		}
        #endregion

        // --- External interface implementation ---

        #region IInternalClassifier implementation

        public override void CloneCategories(ICategory rootToCopy)	
		{
            // The copy becomes this object's root, so later learning fills its harvesters and
            // leaves rootToCopy's harvesters as they were.
            _root = new PrTFIDFRootCategory(rootToCopy);
			base.CloneCategories(_root);
		}
		
		#region classification
		/// <summary>
		/// Each candidate that resolves in _hierarchy gets a score in processedData: the sum of
		/// document weight times vector weight over shared words. For example, the document {5:0.5,
		/// 9:0.25} and the vector {5:0.4, 7:1.0} give 0.2.
		/// </summary>
		public override ICollection<ICategory> Classify(IDictionary<int, double> document, ICollection<ICategory> candidates, SingleProcessedData processedData)
		{
			if (!IsLearned)
			{
				throw new InvalidOperationException("Classifier is not learned");
			}
			double normDocument = 0;
			#region select candidates to _current_branch_

			CategoryDictionary currentBranch = new CategoryDictionary();
			foreach (ICategory category in candidates)
			{
				ICategory branch =_hierarchy[category];
				// Candidates unknown to the hierarchy are dropped without a score.
				if(branch != null)
					currentBranch.Add(branch);
			}
			#endregion

			#region calculate scalar product 
			// The cast requires every resolved node to be a PrTFIDFCategory.
			foreach (PrTFIDFCategory category in currentBranch)
			{
				double productCosine = 0;
				foreach (int lexem in document.Keys)
				{

					if (category.Vector.ContainsKey(lexem))
					{
						productCosine += document[lexem] * category.Vector[lexem];
					}

				}
				normDocument += productCosine;
				processedData.WeightedCategories.Add(new WeightedCategory(category, productCosine, true));
			} 
			#endregion
			
			return currentBranch;
		}
		#endregion

		/// <summary>
		/// Relative frequency of each word in the document
		/// </summary>
		/// <param name="parseResult"></param>
		/// <returns></returns>
		public override IDictionary<int, double> MakeDocumentForClassification(TextHarvester parseResult)
		{
			// Each distinct lexeme maps to its occurrences divided by all tokens. For example, a
			// word seen 4 times in 10 tokens gets 0.4.
			Dictionary<int, double> result = new Dictionary<int, double>();
			foreach (int t in parseResult.Keys)
			{
				result.Add(t, (double)parseResult.GetCountOccur(t) / parseResult.CountTokens);
			}
			return result;
		}


        #region learn
		public override bool LearnDocument(TextHarvester parseResult, ITextSource textSource)
		{
			// Clearing the learned flag makes Classify refuse until OnFinalizeLearning runs again.
			_isLearned = false;
            bool result = false;
			CategoryDictionary currentBranch = new CategoryDictionary();
			foreach (ICategory category in textSource.Categories)
			{
				ICategory branch =_hierarchy[category];
				// Each of the text's categories is expanded with CategoryDictionary.GetSubTree,
				// and only nodes present in the hierarchy are kept.
				foreach(ICategory tcat in CategoryGeneral.GetSubSet(_hierarchy, CategoryDictionary.GetSubTree(branch)))
				{
					if(tcat != null)
						currentBranch.Add(tcat);
				}
			}
			// With no matching category nothing is recorded and false is returned. Otherwise the
			// root counts the text once, however many categories matched.
			if (currentBranch.Count > 0)
			{
				result = true;
				_root.Harvester.Add(parseResult);
				foreach (PrTFIDFCategory cat in currentBranch)
				{
					cat.Harvester.AddPositive(parseResult);
				}
			}
			return result;
		} 
		#endregion
        #endregion

        #region Classification and learning

        /// <summary>
        /// Access to category vector weights while classification or
        /// to category harvester while learning
        /// </summary>
        public override IHarvester this[ICategory category]
        {
            get
            {
                // Gives null, instead of throwing, when the category or the tree is missing.
                if (category == null || _root == null || _hierarchy == null)
                    return null;

                // The root is matched by name and yields its harvester. Any other node is returned
                // itself, since it implements IHarvester by forwarding to its own harvester.
                if (category.Name == _root.Name)
                {
                    return _root.Harvester;
                }
                return (PrTFIDFCategory)_hierarchy[category];
            }
        }

        #endregion

        #region Finalize learning
        /// <summary>
        /// learning document for each category
        /// </summary>
        protected void FinalizeLearningOnChildren(ICategory parent, IProcessingResult processingResult)
        {
            if (processingResult == null) throw new ArgumentNullException("processingResult");
            if (parent == null) throw new ArgumentNullException("parent");
            
            // documentsInParent is a double, so the probability division at the end of the loop is
            // not integer division. norm sums each word's raw weight across all siblings.
            double documentsInParent = this[parent].CountDocuments;
            Dictionary<int, double> norm = new Dictionary<int, double>();

            foreach (PrTFIDFCategory category in parent.Subcategories)
            {
                OnLearnProgressEvent(ProcessingMessage.FormMessage(
                    ProcessingMessage.MessageID.LearningStageCategory, category.GetCaption()));

                category.Vector.Clear();

                if (documentsInParent > 0)
                {
                    foreach (int word in category.Harvester.Keys)
                    {
                        // Example: the parent has 100 documents, and a word is positive in 20 of
                        // child A and 30 of child B. The raw weights are 0.2 and 0.3, and norm is
                        // 0.5.
                        double res = category.Harvester.GetPositive(word) / documentsInParent;
                        if (res > 0)
                        {
                            if (norm.ContainsKey(word))
                                norm[word] += res;
                            else
                                norm.Add(word, res);
                            category.Vector.Add(word, res);
                        }
                    }
                }
                // Example: 25 of the parent's 100 documents gives 0.25.
                category.Probability = category.Harvester.CountDocuments / documentsInParent;
                if (category.Vector.Count <= 0)
                {
                    processingResult.Warnings.Add(ProcessingMessage.FormMessage(
                            ProcessingMessage.MessageID.ZeroLengthCategoryVector, category.GetCaption()));
                }
            }
            // This second pass must wait until every sibling has added to norm. In the example, A
            // becomes 0.4 and B becomes 0.6.
            foreach (PrTFIDFCategory c in parent.Subcategories)
            {
                foreach (int i in c.Harvester.Keys)
                {
                    c.Vector[i] = c.Vector[i] / norm[i];
                }
            }

            // Recursion comes before the clear, because the recursive call reads this child's
            // document count as its documentsInParent.
            foreach (PrTFIDFCategory category in parent.Subcategories)
            {
                FinalizeLearningOnChildren(category, processingResult);
                if (_clearHarvesterAuto)
                {
                    category.Harvester.Clear();
                }
            }
        }

        /// <summary>
        /// Finalize learning on all subcategories
        /// </summary>
        public override void OnFinalizeLearning(IProcessingResult processingResult)
        {
            if (processingResult == null) throw new ArgumentNullException("processingResult");

            // Learning cannot finish unless at least one document reached the root.
            if (_root.Harvester.CountDocuments <= 0)
            {
                throw new LocalizableMessageException(
                    ProcessingMessage.FormMessage(ProcessingMessage.MessageID.EmptyRoot));
            }			
            // Dropping the cached LogIdf makes CalculateLogIdf recompute it from the current root
            // harvester.
            _root.LogIdf = null;			
            CalculateLogIdf();
            // LogIdf and the child vectors both read the harvesters, so they must come before the
            // root harvester is cleared below.
            FinalizeLearningOnChildren(_root, processingResult);
            InitLearnProgress(_hierarchy.Count);
            _isLearned = true;
            if (_clearHarvesterAuto)
            {
                _root.Harvester.Clear();
            }
        }

        /// <summary>
        /// LogIdf is computed only when none is cached, so it stays until it is reset to null.
        /// </summary>
        protected void CalculateLogIdf()
        {
            if (_root.LogIdf == null)
            {
                _root.LogIdf = HarvesterGeneralMethods.CalculateLogIdf(_root.Harvester);
            }
        }

        #endregion
    
        /// <summary>
        /// Category -> (as_string) for debugger
        /// </summary>
        public override string CategoryToString(ICategory category, MorphoCollection lexemeCollection)
        {
            // The text is also stored in Info, so the node's ToString shows it in the debugger.
            StringBuilder result;

            if (_root.Name == category.Name)
            {
                result = new StringBuilder(_root.LogIdf.Count * 10);
                result.AppendLine(_root.GetType().ToString());
                result.AppendLine(_root.GetCaption());
                result.AppendFormat("LogIdf count\t{0}\n", _root.LogIdf.Count);
                result.AppendLine("index\tword\tlogIdf\tcount documents\tcount occur");
                foreach (int index in _root.LogIdf.Keys)
                {
                    result.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\n", index, lexemeCollection.GetWord(index),
                        _root.LogIdf[index], _root.Harvester.GetCountDocuments(index), _root.Harvester.GetCountOccur(index));
                }
                _root.Info = result.ToString();
            }
            else
            {
                PrTFIDFCategory cat = (PrTFIDFCategory)_hierarchy[category];
                if (cat == null)
                {
                    result = new StringBuilder("null");
                }
                else
                {
                    result = new StringBuilder(cat.Vector.Count * 10);
                    result.AppendLine(cat.GetType().ToString());
                    result.AppendLine(cat.GetCaption());
                    result.AppendFormat("Vector count\t{0}\n", cat.Vector.Count);
                    result.AppendFormat("Probability\t{0}\n", cat.Probability);
                    result.AppendLine("index\tword\tvector\tcount documents\tcount occur\tfrequency\tmutual");
                    IHarvester parent = this[cat.Parent];
                    foreach (int index in cat.Vector.Keys)
                    {
                        // Example: the parent has 100 documents and the category 25, so
                        // Probability is 0.25. If the word is in 10 category documents and 20
                        // parent documents, the frequencies are 0.1 and 0.2, and mutualLog is 0.1
                        // × ln(0.1 / 0.2 / 0.25) = 0.1 × ln 2 ≈ 0.069.
                        double frequencyInCategory = (double)cat.Harvester.GetCountDocuments(index) / parent.CountDocuments;
                        double frequencyGeneral = (double)parent.GetCountDocuments(index) / parent.CountDocuments;
                        double mutualLog = frequencyInCategory *
                            Math.Log(frequencyInCategory / frequencyGeneral / cat.Probability);
                        double idf = LogIdf.ContainsKey(index) ? LogIdf[index] : 0;
                        // A word without an IDF entry counts as idf 0, giving min(x, 0). An idf
                        // below 1 lowers a positive score.
                        double mutual = Math.Min(mutualLog, mutualLog * idf);

                        result.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\n",
                            index, lexemeCollection.GetWord(index), cat.Vector[index], cat.Harvester.GetCountDocuments(index), 
                            cat.Harvester.GetCountOccur(index), cat.Harvester.GetPositive(index), mutual);
                    }
                    cat.Info = result.ToString();
                }
            }
            return result.ToString();
        }
        
        #region IStreamSerializable implementation
        
        /// <summary>
        /// The field order must match Save: the learned flag, then the root tree only if learned.
        /// An unlearned stream leaves _root null, so the indexer and LogIdf return null.
        /// </summary>
        public PrTFIDFInternalClassifier(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            this._isLearned = reader.ReadBoolean();
            if (this._isLearned)
            {
                _root = new PrTFIDFRootCategory(stream);
                // The hierarchy is rebuilt from the loaded root, so _hierarchy lookups resolve to
                // the loaded nodes.
                ConstructHierarchy(_root);
            }
        }

        public void Save(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(this.IsLearned);
            if (this.IsLearned)
            {
                _root.Save(stream);
            }           
        }
        #endregion

        #region Calculate stop words

        /// <summary>
        /// Computed on first read and cached on the root. It is null while no root exists.
        /// </summary>
        public override IDictionary<int, double> LogIdf
        {
            get
            {
                if (this._root == null)
                    return null;
                if (this._root.LogIdf == null)
                    CalculateLogIdf();

                return this._root.LogIdf;
            }
        }
        #endregion
    }
}
