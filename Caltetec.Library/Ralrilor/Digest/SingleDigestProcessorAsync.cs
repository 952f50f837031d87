/*
 * Runs a SingleProcessor on a background thread and reports its progress and completion through
 * events, invoked on a UI control's thread when one can be found. BeginProcessText resets the
 * state, creates a new processor, hooks its progress event and starts a thread running
 * ProcessText. That thread stores the result for LastProcessingResult and raises the end event.
 * AbortCurrentProcessing may also raise the end event, and the endRaised flag lets only the first
 * of the two do so. processStarted is set before the thread starts and cleared when it ends or is
 * aborted, and Busy reports it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Ralrilor.Digest
{
	public class SingleDigestProcessorAsync : Component, IDigestProcessorAsync
	{
		private int sourceSymbolsLimit = Int32.MaxValue;

		private IContainer components;

		#region Fields
		private bool processStarted;
		private bool terminationRequired;
		/// <summary>
		/// Holds 0 until the end event has been raised for the current run, then 1. It is swapped
		/// with Interlocked.Exchange so that the worker and an abort cannot both raise the event.
		/// </summary>
		private int endRaised;
		private string swtFilePath;
		private Control _controlHolder;
		private TextProcessingResult textProcessingResult;
		private Thread processThread;
		private IDigestProcessor digestProcessor;
		#endregion

		#region Constants
		private delegate void ShowProgress(DigestProgressArgs args);

		/// <summary>
		/// Bundles the three BeginProcessText arguments so they can pass through the single object
		/// parameter the thread start takes.
		/// </summary>
		private class BeginningTextProcessingParams
		{
			public string ID;
			public List<TextSegment> TextSources;
			public TextProcessParams TextProcessParams;

			public BeginningTextProcessingParams(string id, List<TextSegment> textSources, TextProcessParams textProcessParams)
			{
				ID = id;
				TextSources = textSources;
				TextProcessParams = textProcessParams;
			}
		}

		#endregion

		#region Events
		public event ProcessingProgressHandler ProcessingProgressAsync = null;
		public event ProcessingProgressHandler ProcessingEndAsync = null;

		#endregion

		#region Public

		#region Constructor & Destructor
		public SingleDigestProcessorAsync()
		{
		    InitializeComponent();
		}

		public SingleDigestProcessorAsync(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#endregion

		public bool Busy()
		{
			return processStarted;
		}

		public void AbortCurrentProcessing()
		{
			if ((digestProcessor != null) && Busy())
			{
				// Set before stopping, so that a worker which still finishes skips its own end
				// event.
				terminationRequired = true;
				digestProcessor.AbortCurrentProcessing();
				// Gives the worker up to one second to end after the converter is told to stop; if
				// it is still alive after that, the thread is aborted.
				TimeSpan termTime = new TimeSpan(0, 0, 1);
				processThread.Join(termTime);
				if (processThread.IsAlive)
					processThread.Abort();
				processStarted = false;
				// Unlike the worker's path, this end event runs directly on the calling thread and
				// is not routed through GenerateEventWithControlInvoke.
				if (Interlocked.Exchange(ref endRaised, 1) == 0)
					OnProcessingEndAsync(new DigestProgressArgs("", 1, "Text processing is finished"));
			}
		}

		public void BeginProcessText(string requestID, List<TextSegment> textSources, TextProcessParams textProcessParams)
		{
			try
			{
				terminationRequired = false;
				endRaised = 0;
			    textProcessingResult = null;
				// A new SingleProcessor for each request, so documents and errors from an earlier
				// run are not carried into this one.
				digestProcessor = new SingleProcessor(requestID);
				digestProcessor.ProcessingProgress += digestProcessor_ProcessingProgress;
                processThread = new Thread(ProcessText) { IsBackground = true };
			    // Set before Start, so Busy already returns true when this method returns.
			    processStarted = true;
				processThread.Start(new BeginningTextProcessingParams(requestID, textSources, textProcessParams));
			}
			catch (ThreadAbortException)
			{
			}
		}

		public GlobalParam GetGlobalParam(GlobalParam.Params requiredParams)
		{
			return null;
		}
		#endregion

		#region Private

        #region Methods

        private void digestProcessor_ProcessingProgress(object sender, DigestProgressArgs args)
		{
            GenerateEventWithControlInvoke(new ShowProgress(OnProcessingProgressAsync), args);
		}

        /// <summary>
        /// Picks the target for Invoke: ControlHolder if it is set, otherwise the first open form.
        /// Invoke blocks the worker until the handler has run on that control's thread. With no
        /// control at all, the handler runs on the calling thread through DynamicInvoke.
        /// </summary>
        private void GenerateEventWithControlInvoke(Delegate method, Object args)
		{
			Control controlHolder = null;
			if (ControlHolder != null)
				controlHolder = ControlHolder;
			else if (Application.OpenForms.Count > 0)
				controlHolder = Application.OpenForms[0];

		    if (controlHolder != null)
				controlHolder.Invoke(method, new []{args});
			else
				method.DynamicInvoke(args);
		}

		private void OnProcessingProgressAsync(DigestProgressArgs args)
		{
			if (ProcessingProgressAsync != null)
				ProcessingProgressAsync(this, args);
		}

		private void OnProcessingEndAsync(DigestProgressArgs args)
		{
			if (ProcessingEndAsync != null)
				ProcessingEndAsync(this, args);
		}

		private void ProcessText(Object param)
		{
			try
			{
				var bParams = (BeginningTextProcessingParams)param;
				textProcessingResult = digestProcessor.ProcessText(bParams.ID, bParams.TextSources, bParams.TextProcessParams);
                // The end event is skipped when an abort was requested, because
                // AbortCurrentProcessing raises it itself.
                if (!terminationRequired && Interlocked.Exchange(ref endRaised, 1) == 0)
                    GenerateEventWithControlInvoke(
                        new ShowProgress(OnProcessingEndAsync),
                        new DigestProgressArgs("", 1, "Text processing is finished"));
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception)
			{
				// a failed processing or end subscriber must not end the process
			}
			finally
			{
				// Cleared on every exit path, including a failure or an abort, so that Busy turns
				// false.
				processStarted = false;
			}
		}


		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion


		#endregion

		#region Properties
		public string SWTFilePath
		{
			get { return swtFilePath; }
			set
			{
				swtFilePath = value;
			}
		}

		public int SourceSymbolsLimit
		{
			get { return sourceSymbolsLimit; }
			set { sourceSymbolsLimit = value; }
		}

		public Control ControlHolder
		{
			get { return _controlHolder; }
			set { _controlHolder = value; }
		}

		/// <summary>
		/// Null until a run completes; each BeginProcessText call resets it to null.
		/// </summary>
		public TextProcessingResult LastProcessingResult
		{
			get
			{
				return textProcessingResult;
			}
			
		}
		#endregion


		#endregion
	}
}
