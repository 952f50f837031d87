using System.Collections.Generic;

namespace Ralrilor.Digest
{
	/// <summary>
	/// Digests text segments (plain texts and files converted to text) in one call.
	/// </summary>
	public interface IDigestProcessor
	{
		event ProcessingProgressHandler ProcessingProgress;

		/// <summary>
		/// Returns the digest of all given segments at once; requestID identifies the request in
		/// the result and in progress events.
		/// </summary>
		TextProcessingResult ProcessText(string requestID, List<TextSegment> textSegments, TextProcessParams textProcessParams);

		void AbortCurrentProcessing();
	}

	/// <summary>
	/// Digests text segments on its own thread; progress and end come as events.
	/// </summary>
	public interface IDigestProcessorAsync
	{
		event ProcessingProgressHandler ProcessingProgressAsync;
		event ProcessingProgressHandler ProcessingEndAsync;

		/// <summary>
		/// Starts the work on another thread; the result is reported through ProcessingEndAsync and
		/// then read from LastProcessingResult.
		/// </summary>
		void BeginProcessText(string requestID, List<TextSegment> textSources, TextProcessParams textProcessParams);

		bool Busy();

		void AbortCurrentProcessing();

		TextProcessingResult LastProcessingResult { get; }
	}
}
