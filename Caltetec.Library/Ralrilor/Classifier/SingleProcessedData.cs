using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Class for processing single source data.
	/// </summary>
	public class SingleProcessedData : ISingleProcessedData
	{
		/// <summary>
		/// Processed category.
		/// </summary>
		private ICategory _category;
		/// <summary>
		/// Processing text source.
		/// </summary>
		private ITextSource _textSource;
		/// <summary>
		/// List of weighted detected categories.
		/// </summary>
		private List<IWeightedCategory> _weightedCategories = new List<IWeightedCategory>();
		/// <summary>
		/// Type of the problem which resulted this data.
		/// </summary>
		private ProblemType _problemType;

		/// <summary>
		/// Gets and sets a category.
		/// </summary>
		public ICategory Category { get { return _category; } set { _category = value; } }
		/// <summary>
		/// Gets and sets a text source.
		/// </summary>
		public ITextSource TextSource { get { return _textSource; } set { _textSource = value; } }
		/// <summary>
		/// Gets and sets a type of the problem.
		/// </summary>
		public ProblemType ProblemType { get { return _problemType; } set { _problemType = value; } }

		/// <summary>
		/// Gets a list of weighted categories.
		/// </summary>
		public IList<IWeightedCategory> WeightedCategories { get { return _weightedCategories; } }

		/// <summary>
		/// Clears the data.
		/// </summary>
		public void Clear()
		{
			this._category = null;
			this._textSource = null;
			// The list is emptied in place, not replaced. Any reference already taken from
			// WeightedCategories sees the cleared list.
			this._weightedCategories.Clear();
            // This resets to Undefined, not to the problem type given to the constructor.
            this._problemType = ProblemType.Undefined;
		}

		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="problemType">Problem type.</param>
		public SingleProcessedData(ProblemType problemType)
		{
			this._problemType = problemType;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SingleProcessedData()
		{
		}
	}
    /// <summary>
    /// Exception for wrong type for some operation.
    /// </summary>
    public class ProblemTypeException : System.Exception
    {
        public ProblemType Problem;

        /// <summary>
        /// The exception message is the enum value's name. The Problem field keeps the value so
        /// callers can branch on it.
        /// </summary>
        public ProblemTypeException(ProblemType problem): base(problem.ToString())
        {
            this.Problem = problem;
        }
    }
}
