/*
 * Turns a list of text segments into a TextProcessingResult with a Document for each extracted
 * text. ProcessText stores the segments and parameters, builds a RecursiveConverter, and passes
 * each segment to ProcessSegment. Plain text goes straight to a DigestProcessor, binary content is
 * first split into text entities by the converter, and URL segments add nothing. Progress from
 * each DigestProcessor is passed on through this object's ProcessingProgress event, prefixed with
 * the current file name. Finally CheckSourceSize drops oversized texts, and FormResult combines
 * the errors, warnings and documents and runs PostProcessing on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ralrilor.Digest
{
	public class SingleProcessor : IDigestProcessor
	{
		#region Fields

		/// <summary>
		/// Last Done value reported by the current DigestProcessor, read through
		/// TextProcessingDone.
		/// </summary>
		private float textProcessingDone;
		public readonly string ID;
		protected string descriptionDone = "Waiting for proccess starting...";
		private object descriptionSync = new object();

		private string currentProcessingFile = "";

		private TextProcessParams textProcessParams;
		private List<TextSegment> textSegments;

		/// <summary>
		/// Collects documents across all segments of a run; the async wrapper creates a new
		/// SingleProcessor for each request.
		/// </summary>
		protected List<Document> documents = new List<Document>();
		
		protected const string descriptionWaiting = "Waiting for proccess starting...";
		protected const string descriptionXmlForming = "Result is forming in xml-view...";
		protected const string descriptionConverting = "Converting in UT8 text view...";
		private DigestProcessor digestProcessor;
		private BaseFormatConverter converter;

		/// <summary>
		/// A document whose Text is longer than this loses it in CheckSourceSize.
		/// </summary>
		protected int maxCountSymbolsInReturnSource = 3000000;

		private List<LogMessage> commonErrors = new List<LogMessage>();
		private List<LogMessage> commonWarnings = new List<LogMessage>();
		protected const string plainFormatID = "Text";
		protected const string plainExtractor = "UTF-8 plain text-extractor.";

		#endregion

		#region Events
		public event ProcessingProgressHandler ProcessingProgress;
		#endregion

	    #region Constants
        private const string warningBigSource = "The source size is too large. Source & structure can not be displayed and saved.";
	    #endregion

		#region Public
		#region Initialization
		public SingleProcessor(string id)
		{
			ID = id;
		}
		#endregion

		public TextProcessingResult ProcessText(string requestID, List<TextSegment> textSegments, TextProcessParams textProcessParams)
		{
			TextProcessingResult textProcessingResult;
			try
			{
				OnProcessingProgressHandler();
				this.textProcessParams = textProcessParams;
				this.textSegments = textSegments;

				// Kept in a field so that AbortCurrentProcessing can stop it while segments are
				// being converted.
				converter = new RecursiveConverter(textProcessParams.Ocr, textProcessParams.PreprocessDosFormatting);
				foreach (TextSegment segment in TextSegments)
					ProcessSegment(segment);
					
				CheckSourceSize(documents);
				textProcessingResult = FormResult(commonErrors, commonWarnings);
			}
			catch(Exception ex)
			{
				// Any failure is recorded as an InternalException common error with the full
				// exception text. A result is still built from the documents collected so far, and
				// null is returned only if building that result also throws.
				commonErrors.Add(new LogMessage((int)ErrorCodes.InternalException, ex.ToString()));
				try
				{
					textProcessingResult = FormResult(commonErrors, commonWarnings);
				}
				catch
				{
					textProcessingResult = null;
				}
			}
			return textProcessingResult;
		}
		#endregion

		#region Properties
		public float TextProcessingDone
		{
			get
			{
				lock(descriptionSync)
				{
					return textProcessingDone;
				} 
			}
		}

		public string DescriptionDone
		{
			get
			{
				lock(descriptionSync)
				{
					return descriptionDone;
				} 
			}
			set
			{}
		}

		public Requisitions Requisitions
		{
			get { return TextProcessParams.Requisitions; }
		}

		public string Name
		{
			get { return "Single Processor"; }
		}

		/// <summary>
		/// Gets Params of Text Processing. 
		/// </summary>
		public TextProcessParams TextProcessParams
		{
			get { return textProcessParams; }
		}

		public List<TextSegment> TextSegments
		{
			get { return textSegments; }
		}
		#endregion

		#region Private

        #region Methods

        private void ProcessSegment(TextSegment segment)
		{
			switch(segment.TextSettings.TypeOfText)
			{
				case TextType.PLAIN:
				{
					var plainSegment = (PlaneTextSegment)segment;
					var plainEntity = new TextEntity(plainFormatID, plainSegment.TextSettings.Name, plainSegment.Text, "Plane", false, -1, plainSegment.TextAsBinary.Length);
					documents.Add(AddProcessedText(plainEntity, TextProcessParams));
					break;
				}
				case TextType.URL:
					break;
				case TextType.BINARY:
				{
					var entities = new List<TextEntity>();
					descriptionDone = descriptionConverting;
					OnProcessingProgressHandler();
					// One binary segment can yield several entities, and each entity becomes its
					// own Document.
					entities = converter.GetTextEntities(segment.TextSettings.Name, segment.TextAsBinary);

					foreach (TextEntity entity in entities)
					{
						currentProcessingFile = entity.Name;
						// Entities the converter marked with errors are not digested. They still
						// appear in the result as documents carrying only source info, warnings
						// and errors.
						if (!entity.HaveErrors())
							documents.Add(AddProcessedText(entity, TextProcessParams));
						else
							documents.Add(AddConverterErrorInfo(entity));
					}
					break;
				}
			}
		}

		private Document AddProcessedText(TextEntity entity, TextProcessParams textParams)
		{
			// A new DigestProcessor for each entity, subscribed here so that its progress reaches
			// ProcessingProgress. The field holds only the latest one.
			digestProcessor = new DigestProcessor();
			digestProcessor.ProcessingProgress += digestProcessor_ProcessingProgress;
			Document processedDocument = digestProcessor.ProcessText(entity.Name, entity.Text, textParams);

			processedDocument.Name = entity.Name;
			processedDocument.SourceInfo = entity.SourceInfo;
			// Symbols is recounted from the extracted text and replaces any value the converter
			// set in SourceInfo.
			processedDocument.SourceInfo.Symbols = SourceInfo.GetCountSymbols(entity.Text);
			processedDocument.Warnings.AddRange(entity.Warnings);
			processedDocument.Errors.AddRange(entity.Errors);

            // Without the Source requisition the text is dropped here, so CheckSourceSize later
            // skips this document because its Text is null.
            if ((textParams.Requisitions & Requisitions.Source) == 0)
                processedDocument.Text = null;

			return processedDocument;
		}

		private Document AddConverterErrorInfo(TextEntity entity)
		{
			var document = new Document
			{
				SourceInfo = entity.SourceInfo,
				Name = entity.Name
			};
			document.Warnings.AddRange(entity.Warnings);
			document.Errors.AddRange(entity.Errors);
			return document;
		}

		private void digestProcessor_ProcessingProgress(object sender, DigestProgressArgs args)
		{
			// The description becomes the current file name, a space, then the stage the
			// DigestProcessor reported.
			descriptionDone = currentProcessingFile + " " + args.Stage;
			textProcessingDone = args.Done;
			OnProcessingProgressHandler();
		}
		
		
		private TextProcessingResult FormResult(List<LogMessage> commonErrors, List<LogMessage> commonWarnings)
		{
			descriptionDone = descriptionXmlForming;
			OnProcessingProgressHandler();
			var fileNames = new List<string>();
			// The file names include every segment, even URL segments that produced no document.
			foreach (TextSegment f in textSegments)
				fileNames.Add(f.TextSettings.Name);
			var result = new TextProcessingResult(fileNames, TextProcessParams);

			result.AddRangeErrorsAndWarnings(commonErrors, commonWarnings);
			result.Documents.AddRange(documents);
			
			return PostProcessing.FormPostProcessResult(result);
		}
		
		private void Stop(string description)
		{
			descriptionDone = "Process was interrrupted. " + description;
		}

		protected virtual void OnProcessingProgressHandler()
		{
			// Builds the event arguments from the lock-guarded properties, so they carry the last
			// Done value and description that were set.
			if (ProcessingProgress != null)
				ProcessingProgress(this, new DigestProgressArgs(ID, TextProcessingDone, DescriptionDone));
		}

		private void CheckSourceSize(List<Document> documents)
		{
			foreach (Document document in documents)
			{
                // Applies only when the Source requisition is set. For example, a Text of length
                // 3,500,000 is over the 3,000,000 limit, so the document gets a LargeSizeWarning
                // and its Text is cleared.
                if (document.Text != null && document.Text.Length > maxCountSymbolsInReturnSource && (Requisitions & Requisitions.Source) != 0)
				{
					document.Warnings.Add(new LogMessage((int)WarningCodes.LargeSizeWarning, warningBigSource));
					document.Text = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Stops only the converter; the async wrapper then waits up to a second for its worker
		/// thread and aborts it if it is still running.
		/// </summary>
		public void AbortCurrentProcessing()
		{
			if (converter != null)
				converter.Stop();
		}

		public GlobalParam GetGlobalParam(GlobalParam.Params requiredParams)
		{
			return null;
		}
		#endregion
	}
}
