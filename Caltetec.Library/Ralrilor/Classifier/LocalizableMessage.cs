using System.Collections.Generic;
using Ralrilor.Classifier;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Message with ID and default text
    /// </summary>
    /// <remarks>Localized messages are got from message ID in used resource files</remarks>
    public class LocalizableMessage : ILocalizableMessage
    {
        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="messageID">message ID</param>
        /// <param name="defaultTextPattern">text pattern for use, if localized message is not found</param>
        public LocalizableMessage(string messageID, string defaultTextPattern)
        {
            _messageID = messageID;
            _defaultTextPattern = defaultTextPattern;
        }
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="messageID">message ID</param>
        /// <param name="defaultTextPattern">text pattern for use, if localized message is not found</param>
        /// <param name="parameters">collection of parameters</param>
        public LocalizableMessage(string messageID, string defaultTextPattern, IEnumerable<string> parameters)
            : this(messageID, defaultTextPattern)
        {
            // Copies the sequence, so later changes to the caller's collection do not affect this
            // message. A null sequence throws ArgumentNullException.
            _parameters = new List<string>(parameters);
        }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="messageID">message ID</param>
        /// <param name="defaultTextPattern">text pattern for use, if localized message is not found</param>
        /// <param name="parameter1">first parameter for pattern</param>
        public LocalizableMessage(string messageID, string defaultTextPattern, string parameter1): this(messageID, defaultTextPattern)
        {
            // _parameters is created at its declaration, so it already exists after chaining.
            // parameter1 fills {0}.
            _parameters.Add(parameter1);
        }
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="messageID">message ID</param>
        /// <param name="defaultTextPattern">text pattern for use, if localized message is not found</param>
        /// <param name="parameter1">first parameter for pattern</param>
        /// <param name="parameter2">second parameter for pattern</param>
        public LocalizableMessage(string messageID, string defaultTextPattern, string parameter1, string parameter2)
            : this(messageID, defaultTextPattern, parameter1)
        {
            // Appended after parameter1, so it fills {1}.
            _parameters.Add(parameter2);
        }

        #endregion

        #region ILocalizableMessage Members

        public string MessageID
        {
            get { return _messageID; }
        }

        string _messageID;

        public string DefaultText
        {
            get
            {
                // Formatted on every read, so changes to Parameters show up here.
                return FillPattern(_defaultTextPattern);
            }
        }

        string _defaultTextPattern;

        /// <summary>
        /// Returns the live list: adding to it changes what later formatting substitutes.
        /// </summary>
        public System.Collections.Generic.IList<string> Parameters
        {
            get { return _parameters; }
        }

        List<string> _parameters = new List<string>();
        /// <summary>
        /// fill pattern with localized message or default text name of message by ID
        /// </summary>
        public string FillPattern(string pattern)
        {
            // Example: "{0} of {1}" with parameters "3" and "5" gives "3 of 5". A placeholder
            // index beyond the parameter count throws FormatException. A null pattern throws
            // ArgumentNullException.
            return string.Format(pattern, _parameters.ToArray());
        }

        #endregion
    }
}
