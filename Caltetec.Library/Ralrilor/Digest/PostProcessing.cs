/*
 * Cleans up a finished TextProcessingResult and returns the same object. FormPostProcessResult
 * first removes repeated common errors, then adds one summary warning if any document has errors
 * and another if any document has warnings.
 */
using System.Collections.Generic;

namespace Ralrilor.Digest
{
	internal class PostProcessing
	{
		/// <summary>
		/// Keeps only the first occurrence of each error and keeps their order, so [A, B, A]
		/// becomes [A, B]. The list is rewritten in place, so the caller's reference to it stays
		/// valid.
		/// </summary>
		static private void RemoveSameErrors(List<LogMessage> errors)
		{
			if (errors.Count == 0)
				return;

			var postProcessedErrors = new List<LogMessage> {errors[0]};

			for (int i = 1; i < errors.Count; i++)
			{
				if (!FindMessage(errors[i], postProcessedErrors))
					postProcessedErrors.Add(errors[i]);
			}
			errors.Clear();
			errors.AddRange(postProcessedErrors);
		}

		static private bool FindMessage(LogMessage message, List<LogMessage> messages)
		{
			foreach (LogMessage m in messages)
			{
				// Two messages count as the same when their ToString text matches, whatever their
				// other fields hold.
				if (m.ToString() == message.ToString())
					return true;
			}
			return false;
		}

		static private bool HaveDocsErrors(TextProcessingResult result)
		{
			foreach (Document d in result.Documents)
			{
				if (d.HaveErrors())
					return true;
			}
			return false;
		}

		static private bool HaveDocsWarnings(TextProcessingResult result)
		{
			foreach (Document d in result.Documents)
			{
				if (d.HaveWarnings())
					return true;
			}
			return false;
		}

		static public TextProcessingResult FormPostProcessResult(TextProcessingResult result)
		{
			RemoveSameErrors(result.Errors);
			if (HaveDocsErrors(result))
			{
				result.Warnings.Add(new LogMessage((int)WarningCodes.CommonError, "Some documents have errors."));
			}
			if (HaveDocsWarnings(result))
			{
				result.Warnings.Add(new LogMessage((int)WarningCodes.CommonWarning, "Some documents have warnings."));
			}
			return result;
		}
	}
}
