using System.Collections.Generic;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Class of a weighted category.
	/// </summary>
	public class WeightedCategory : IWeightedCategory
	{
		/// <summary>
		/// Weight of a category.
		/// </summary>
		private double _weight;
		/// <summary>
		/// Weighted category.
		/// </summary>
		private ICategory _category;
		/// <summary>
		/// flag of detected.
		/// </summary>
		private bool _isDetected;
		/// <summary>
		/// Gets weight.
		/// </summary>
		public float Weight { get { return (float)_weight; } }
		/// <summary>
		/// Gets or sets weight.
		/// </summary>
		public double DoubleWeight { get { return _weight; } set { _weight = value; } }
		/// <summary>
		/// Gets or sets category.
		/// </summary>
		public ICategory Category { get { return _category; } set { _category = value; } }
		/// <summary>
		/// Gets or sets Detection flag.
		/// </summary>
		public bool IsDetected { get { return _isDetected; } set { _isDetected = value; } }

		/// <summary>
		/// Default constructor
		/// </summary>
		public WeightedCategory()
			: this(null, 0, false)
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="category">category.</param>
		/// <param name="weight">weight.</param>
		/// <param name="isDetected">detected flag.</param>
		public WeightedCategory(ICategory category, double weight, bool isDetected)
		{
			_category = category;
			// The weight is stored as double, and Weight narrows it to float. The copy constructor
			// passes that float Weight, so a copy loses precision: 0.1 comes back as about
			// 0.100000001490116.
			_weight = weight;
			_isDetected = isDetected;
		}

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="weighted">Initial category.</param>
        public WeightedCategory(IWeightedCategory weighted)
            : this(weighted.Category, weighted.Weight, weighted.IsDetected)
        {
        }

        #region ICategory Members
        /// <summary>
        /// These explicit ICategory members are reachable only through an ICategory reference. They
        /// return null when no category is set, so a default-constructed instance can be read this
        /// way without throwing.
        /// </summary>
        ICategory ICategory.Owner
        {
            get
            {
                return Category == null ? null : Category.Owner;
            }
        }

        ICollection<ICategory> ICategory.Subcategories
        {
            get
            {
                return Category == null ? null : Category.Subcategories;
            }
        }

        string ICategory.Name
        {
            get
            {
                return Category == null ? null : Category.Name;
            }
        }

        /// <summary>
        /// Returns caption of this category for default language.
        /// </summary>
        /// <returns>caption</returns>
        public string GetCaption()
        {
            // Unlike the explicit members above, the caption members have no null check and need
            // Category to be set. With the default constructor they throw NullReferenceException.
            return _category.GetCaption();
        }
        /// <summary>
        /// Returns caption of this category for specific language.
        /// </summary>
        /// <param name="language">Specific language</param>
        /// <returns>Caption of null if absent and useDefaultIfAbsent == false.</returns>
        public string GetCaption(System.Globalization.CultureInfo language)
        {
            // The language lookup and any fallback are left entirely to the wrapped category.
            return _category.GetCaption(language);
        }
        /// <summary>
        /// Returns caption of this category for specific language.
        /// </summary>
        /// <param name="language">Specific language</param>
        /// <param name="useDefaultIfAbsent">if true and the specific language caption is absented, then the default caption value will used.
        /// The default is invariant culture.</param>
        /// <returns>caption</returns>
        public string GetCaption(System.Globalization.CultureInfo language, bool useDefaultIfAbsent)
        {
            return _category.GetCaption(language, useDefaultIfAbsent);
        }

        /// <summary>
        /// Returns list of all of CultureInfo which caption is defined.
        /// </summary>
        public ICollection<System.Globalization.CultureInfo> CaptionLanguages { get { return _category.CaptionLanguages; } }
        #endregion //ICategory Members
	}
}
