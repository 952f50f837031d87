using System.Collections.Generic;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Result of the processing process.
	/// </summary>
	public class ProcessingResult : IProcessingResult
	{
		/// <summary>
		/// List of errors.
		/// </summary>
		private List<ILocalizableMessage> _errors = new List<ILocalizableMessage>();

		/// <summary>
		/// List of warnings.
		/// </summary>
		private List<ILocalizableMessage> _warnings = new List<ILocalizableMessage>();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ProcessingResult()
		{
		}
		/// <summary>
		/// Gets warnings
		/// </summary>
		public IList<ILocalizableMessage> Warnings { get { return _warnings; } }
		/// <summary>
		/// Gets errors.
		/// </summary>
		public List<ILocalizableMessage> Errors { get { return _errors; } }
	}
}
