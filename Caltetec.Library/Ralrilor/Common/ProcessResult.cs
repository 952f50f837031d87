/*
 * Declares the progress event handler and holds the outcome of a process: a localizable message
 * and a success flag, both set only in the constructor and read through properties.
 */
namespace Ralrilor.Common
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>Result of a process: its message and whether it succeeded.</summary>
    public class ProcessResult
    {
        private readonly LocalizableMessage _message;
        private readonly bool _sucessfully;

        public ProcessResult(LocalizableMessage message, bool sucessfully)
        {
            _message = message;
            _sucessfully = sucessfully;
        }

        public LocalizableMessage Message
        {
            get { return _message; }
        }

        public bool Sucessfully
        {
            get { return _sucessfully; }
        }
    }
}
