/*
 * A warning or error entry: an integer code with mutable message text.
 */
namespace Ralrilor.Digest
{
	public class LogMessage
	{
		public string Text;
		public readonly int Code;

		public LogMessage(int code, string text)
		{
			this.Code = code;
			this.Text = text;
		}

		public LogMessage(int code) : this(code, "") { }
	}
}
