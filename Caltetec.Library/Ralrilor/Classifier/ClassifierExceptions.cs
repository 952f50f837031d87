using System;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// Exception for such a situation when a parent assigned to a node, but this parent is that node included to its hierarchy.
	/// </summary>
	public class CouldNotBeParentException : ArgumentException
	{
		/// <summary>
		/// Default message.
		/// </summary>
		private const string _message = "The node could not be parent because included in hierarchy as a child.";
		/// <summary>
		/// Default constructor.
		/// </summary>
		public CouldNotBeParentException(): base(_message) {}
		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="paramName">Name of a parameter.</param>
		public CouldNotBeParentException(string paramName): base(_message, paramName) {}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="serializationInfo">Information of serialization.</param>
		/// <param name="streamingContext">Context of streaming.</param>
		public CouldNotBeParentException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="exception">Inner exception.</param>
		public CouldNotBeParentException(System.Exception exception)
			: base(_message, exception)
		{
		}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="paramName">Name of a parameters.</param>
		/// <param name="exception">Inner exception.</param>
		public CouldNotBeParentException(string paramName, System.Exception exception)
			: base(_message, paramName, exception)
		{
		}
	}
	/// <summary>
	/// Exception for such a situation when a child assigned to a node, but this child is that node included to its hierarchy.
	/// </summary>
	public class CouldNotBeChildException : ArgumentException
	{
		/// <summary>
		/// Default message.
		/// </summary>
		private const string _message = "The node could not be child because included in hierarchy as a parent.";
		/// <summary>
		/// Default constructor.
		/// </summary>
		public CouldNotBeChildException() : base(_message) { }
		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="paramName">Name of a parameter.</param>
		public CouldNotBeChildException(string paramName) : base(_message, paramName) { }
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="serializationInfo">Information of serialization.</param>
		/// <param name="streamingContext">Context of streaming.</param>
		public CouldNotBeChildException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="exception">Inner exception.</param>
		public CouldNotBeChildException(System.Exception exception)
			: base(_message, exception)
		{
		}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="paramName">Name of a parameters.</param>
		/// <param name="exception">Inner exception.</param>
		public CouldNotBeChildException(string paramName, System.Exception exception)
			: base(_message, paramName, exception)
		{
		}
	}

	/// <summary>
	/// Exception for localizable message.
	/// </summary>
	public class LocalizableMessageException : Exception
	{
		/// <summary>
		/// Localizable message.
		/// </summary>
		public LocalizableMessage LocalizableMessage;

		/// <summary>
		/// Constructor with parameter.
		/// </summary>
		/// <param name="localizableMessage">LocalizableMessage.</param>
		public LocalizableMessageException(LocalizableMessage localizableMessage)
			: base()
		{
			// The base Exception message stays at its default text. The readable text is carried
			// only in LocalizableMessage, which ClassifierTeacher.Learn copies into the result's
			// Errors list.
			this.LocalizableMessage = localizableMessage;
		}
	}
}
