/*
 * Carries progress reports and messages whose text is built from a pattern and an ordered list of
 * string parameters. A LocalizableMessage keeps an identifier, a default pattern and the
 * parameters, and FillPattern applies those parameters to whatever pattern it is given. A caller
 * can therefore format a different pattern looked up by MessageID, while DefaultText formats the
 * stored one. ProgressEventArgs pairs such a message with a progress figure and a display style,
 * and as a CancelEventArgs it lets a handler ask for cancellation.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    public class ProgressEventArgs : System.ComponentModel.CancelEventArgs
    {
        public enum ProgressStyles
        {
            Percents = 0,
            Message = 1,
            ActionIndicator = 2,
            ModalInfo = 4
        }

        /// <summary>
        /// The two-argument constructor leaves this at its default value, Percents (0).
        /// </summary>
        public readonly ProgressStyles RecommendedStyle;
        public readonly LocalizableMessage Message;
        public readonly ushort Done;

        public ProgressEventArgs(LocalizableMessage message, ushort done)
        {
            Message = message;
            Done = done;
        }

        public ProgressEventArgs(LocalizableMessage message, ushort done, ProgressStyles style)
        {
            Message = message;
            Done = done;
            RecommendedStyle = style;
        }
    }

    public class LocalizableMessage : ILocalizableMessage, ICloneable
    {
        private string _messageID;
        private string _defaultTextPattern;
        private List<string> _parameters = new List<string>();

        /// <summary>
        /// Copies the parameters one by one into a new list, so the copy and the source can later
        /// be changed apart from each other.
        /// </summary>
        public LocalizableMessage(LocalizableMessage message)
        {
            _messageID = message._messageID;
            _defaultTextPattern = message._defaultTextPattern;
            _parameters = new List<string>();
            foreach (var parameter in message._parameters)
            {
                _parameters.Add(parameter);
            }
        }

        public LocalizableMessage(string messageID, string defaultTextPattern)
        {
            _messageID = messageID;
            _defaultTextPattern = defaultTextPattern;
        }

        public LocalizableMessage(string messageID, string defaultTextPattern, IEnumerable<string> parameters) :
            this(messageID, defaultTextPattern)
        {
            // Replaces the empty list made by the field initializer with a copy of the given
            // sequence.
            _parameters = new List<string>(parameters);
        }

        public LocalizableMessage(string messageID, string defaultTextPattern, string parameter1) :
            this(messageID, defaultTextPattern)
        {
            _parameters.Add(parameter1);
        }

        /// <summary>
        /// Chains through the one-parameter constructor, so parameter1 ends up at index 0 and
        /// parameter2 at index 1.
        /// </summary>
        public LocalizableMessage(string messageID, string defaultTextPattern, string parameter1, string parameter2) :
            this(messageID, defaultTextPattern, parameter1)
        {
            _parameters.Add(parameter2);
        }

        public string MessageID
        {
            get { return _messageID; }
        }

        public string DefaultText
        {
            get { return FillPattern(_defaultTextPattern); }
        }

        /// <summary>
        /// Returns the live list, so edits made through it change later results of DefaultText and
        /// FillPattern.
        /// </summary>
        public IList<string> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Placeholders index into the parameters. For example, the pattern "Copied {0} of {1}"
        /// with parameters "3" and "10" gives "Copied 3 of 10". A placeholder whose index is past
        /// the last parameter makes string.Format throw FormatException.
        /// </summary>
        public string FillPattern(string pattern)
        {
            return string.Format(pattern, _parameters.ToArray());
        }

        public object Clone()
        {
            return new LocalizableMessage(this);
        }
    }
}
