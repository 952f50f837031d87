/*
 * Builds LocalizableMessage instances for classifier log events. Each MessageID value serves both
 * as the message ID (through its enum name) and as an index into DefaultTextPattern. The array's
 * order must therefore match the enum's declaration order exactly: inserting or reordering a
 * member without its pattern shifts every later message or runs past the end of the array.
 * Patterns use string.Format placeholders that are filled from the parameters passed to
 * FormMessage.
 */
namespace Ralrilor.Classifier
{
    /// <summary>
    /// classifier log messages
    /// </summary>
    ///
    public static class ProcessingMessage
    {
        /// <summary>
        /// predefined messages
        /// </summary>
        public enum MessageID
        {
            /// <summary>
            /// learning or classification is canceled by user
            /// </summary>
            UserAbort,
            /// <summary>
            /// language of classified document is not supported by classifier
            /// </summary>
            UnsupportedLanguage,
            /// <summary>
            /// started learning
            /// </summary>
            StartingLearning,
            /// <summary>
            /// file processing started
            /// </summary>
            ProcessingFile,
            /// <summary>
            /// The members from here on carry no descriptions, but each one still pairs with the
            /// pattern at its position; ProcessingCategoryData is at position 4 and gets
            /// "Processing category '{0}'.".
            /// </summary>
            ProcessingCategoryData,
            ProcessingDictionaryData,
            TextBaseWithoutCategories,
            NoDocumentsToLearn,
            EmptyDocument,
            DocumentParsingError,
            LearnIsNotSupported,
            EmptyCategory,
            DocumentWithoutCategories,
            TextTooShort,
            OtherError,
            NoCategory,
            NoTextSource,
            ParsingTextSourcesRequested,
            ParsingTextSourceRequested,
            UncategorisedText,
            ParsingFailed,
            EmptyText,
            RequestDimensionsReduction,
            Cancelation,
            MSG_STOPPED,
            LearningStageCategory,
            ZeroLengthCategoryVector,
            /// <summary>
            /// EmptyRoot is the last member, at position 27, and pairs with the last pattern, "Root
            /// category is empty.".
            /// </summary>
            EmptyRoot,
        }

        /// <summary>
        /// not localized message by text
        /// </summary>
        public static LocalizableMessage FormMessage(string text)
        {
            // The free text serves as both ID and pattern, with its braces doubled so
            // string.Format prints them literally: "a {b}" becomes the pattern "a {{b}}", and
            // DefaultText gives back "a {b}". The text must not be null, because Replace is called
            // on it.
            return new LocalizableMessage(text, text.Replace("{", "{{").Replace("}", "}}"));
        }

        /// <summary>
        /// Indexed by (int)MessageID; its 28 entries match the enum's 28 members. A pattern with
        /// {0} or {1} needs at least that many parameters, or string.Format throws FormatException
        /// when DefaultText is read.
        /// </summary>
        public static string[] DefaultTextPattern = new[]
            {
                "Canceled by user.",
                "Unsupported language in document '{0}'.",
                "Starting learning.",
                "Processing file '{0}'.",
                "Processing category '{0}'.",
                "Processing dictionary data.",
                "Text base does not contain categories.",
                "Text base does not contain documents to learn.",
                "Empty document '{0}'.",
                "Document '{0}' parsing error: {1}.",
                "Learn is not supported.",
                "Empty category with caption '{0}'.",
                "Document '{0}' does not belong to any category and can not be used for classifier training.",
                "Text too short: '{0}'",
                "Exception info: {0}",
                "Text base does not contain a category tree.",
                "Text base does not contain text sources.",
                "Parsing text sources.",
                "Parsing text source '{0}'.",
                "Text '{0}' does not belong to any category and is skipped.",
                "Text '{0}' parsing failed: {1}.",
                "Empty text '{0}'.",
                "Reducing dimensions.",
                "Learning canceled.",
                "Learning stopped.",
                "Learning category '{0}'.",
                "Zero length vector of category '{0}'.",
                "Root category is empty."
            };
        /// <summary>
        /// message by message id
        /// </summary>
        public static LocalizableMessage FormMessage(MessageID id)
        {
            // The ID is the enum name, such as "EmptyRoot". No parameters are attached, so this
            // overload suits only patterns without placeholders.
            return new LocalizableMessage(id.ToString(), DefaultTextPattern[(int)id]);
        }

        /// <summary>
        /// message by message id with collection parameters
        /// </summary>
        public static LocalizableMessage FormMessage(MessageID id, System.Collections.Generic.IEnumerable<string> parameters)
        {
            // Parameters are copied in sequence order and fill {0}, {1} and so on in that order.
            return new LocalizableMessage(id.ToString(), DefaultTextPattern[(int)id], parameters);
        }

        /// <summary>
        /// message by message id with one parameter
        /// </summary>
        public static LocalizableMessage FormMessage(MessageID id, string parameter1)
        {
            // The single parameter fills {0}, as in "Processing file '{0}'.".
            return new LocalizableMessage(id.ToString(), DefaultTextPattern[(int)id], parameter1);
        }

        /// <summary>
        /// message by message id with two parameters
        /// </summary>
        public static LocalizableMessage FormMessage(MessageID id, string parameter1, string parameter2)
        {
            // The parameters fill {0} and {1} in that order; DocumentParsingError takes the
            // document name and then the error text.
            return new LocalizableMessage(id.ToString(), DefaultTextPattern[(int)id], parameter1, parameter2);
        }
    }
}
