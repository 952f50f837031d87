/*
 * Turns the shared download manager into a blocking single-file download that reports progress by
 * polling. Download clears the shared _result field, queues one task, then raises Progress every
 * 500 ms until some path writes _result. The path check, the URI and provider checks, a cancel
 * from a Progress handler, and the manager's error and session-ended events all write _result.
 * Several of them only write while it is still null, so the first failure usually decides the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ralrilor.Common;
using Ralrilor.Network.Downloads.Core;
using Ralrilor.Network.Downloads.Core.Extension.AutoDownloads;
using Ralrilor.Network.Downloads.Core.Extension.PersistedList;
using Ralrilor.Network.Downloads.Core.Extension.Protocols;
using Ralrilor.Network.Downloads.Core.Extension.SpeedLimit;
using Ralrilor.Network.Downloads.Core.Extensions;
using Ralrilor.Network.Downloads.Core.UI;

namespace Ralrilor.Network
{
	public class DownLoadsManager : IDownloader
	{
		public event ProgressEventHandler Progress;	
		private string terminatedByUser = "Downloading terminated by user";
		private string sessionEnd = "Download session ended";	
		private string notFoundProvider = "Can't find ProtocolProviderType. May be Invalid URL format, please check the location field.";
		private string badUri = "Invalid URL format, please check the location field.";
		private string processInfo = "Downloading file : {0}";
		private string endingDownload = "Finishing downloading file";
		private string downLoadUri = "Starting download from uri: {0}";
		private ProcessResult _result = null;

		private static DownLoadsManager _instance = null;

		public static DownLoadsManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new DownLoadsManager();
					return _instance;
				}
				return _instance;
			}
		}
		
		private List<IExtension> extensions;
		
		/// <summary>
		/// The private constructor runs once through Instance, so the manager's events get exactly
		/// one subscription for the process.
		/// </summary>
		private DownLoadsManager()
		{
			FillExtensions();

			DownloadManager.Instance.DownloadError +=
				   new EventHandler<DownloaderEventArgs>(Instance_DownloadError);
			DownloadManager.Instance.DownloadsEnded +=
				new EventHandler(Instance_DownloadsEnded);		
		}
				
		private void FillExtensions()
		{
			extensions = new List<IExtension>();
			extensions.Add(new CoreExtention());
			extensions.Add(new HttpFtpProtocolExtension());
			extensions.Add(new SpeedLimitExtension());
			extensions.Add(new PersistedListExtension());
			extensions.Add(new AutoDownloadsExtension());
		}


		#region Write to Log

		private void WriteLog(string message)
		{
			if (LoggerBase.Instance != null)
			{
				
				// Each record is prefixed with the current local time.
				LoggerBase.Instance.AddRecord("{1}",string.Format("{0} {1}", DateTime.Now.ToString(), message));
			}
		}

		#endregion

		#region ForwardingEvents
		protected virtual void OnProgress(ProgressEventArgs args)
		{
			if (Progress != null)
			{
				// Handlers always receive a null sender.
				Progress(null, args);
			}
		}

		private void SendInfoMessage(ProgressEventArgs args)
		{
			// Cancel is reset before every raise, so a handler must set it again on each tick to
			// stop. Setting it clears every download in the shared manager and stores a failure,
			// which ends the loop in Download.
			args.Cancel = false;
			OnProgress(args);
			if (args.Cancel)
			{
				WriteLog(terminatedByUser);
				DeleteDownloads();
				_result = new ProcessResult(CreateLocMessage(terminatedByUser, terminatedByUser), false);
			}
		}

		private void DeleteDownloads()
		{
			DownloadManager.Instance.RemoveAllDownload();
		}

		#endregion

		private LocalizableMessage CreateLocMessage(string messID, string defMessage)
		{

			// Braces are doubled, so "a{b}" becomes "a{{b}}". The text then stays literal if it is
			// later used as a format string.
			return new LocalizableMessage(messID, defMessage.Replace("{", "{{").Replace("}", "}}"));
		}


		#region DownloadManager events handler

		private void Instance_DownloadError(object sender, DownloaderEventArgs e)
		{
			
			try
			{
				if (e.Downloader.LastError != null)
				{
					WriteLog(e.Downloader.LastError.Message);
				}
			}
			catch (Exception exc)
			{
				WriteLog("Finded error can't be specified. " + exc);
			}
			// An earlier outcome, such as a user cancel, is kept. The first download error
			// otherwise becomes the failure result.
			if (_result == null)
			{
				_result = new ProcessResult(CreateLocMessage(e.Downloader.LastError.Message, e.Downloader.LastError.Message), false);
			}
		}

		private void Instance_DownloadsEnded(object sender, EventArgs e)
		{
			// The session counts as a success only if nothing set a failure before it ended.
			if (_result == null)
			{
				WriteLog(sessionEnd);
				_result = new ProcessResult(CreateLocMessage(sessionEnd, sessionEnd), true);
			}
		}

		#endregion
		
		private bool CheckPathTo(string filename)
		{
			try
			{
				// Deleting an existing target makes the download start from an empty file.
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}

				return true;
			}
			catch (Exception exc)
			{
				if (exc.InnerException != null)
				{
					WriteLog(exc.InnerException.Message);
				}
				else
				{
					WriteLog(exc.Message);
				}
				// This overwrites any earlier result. AddDownloadTask then sees a non-null _result
				// and keeps this message instead of badUri.
				_result = new ProcessResult(CreateLocMessage(exc.Message, exc.Message), false);
				return false;
			}
		}
	
		private void AddDownloadTask(string uriFrom, string pathTo)
		{
			// The target is checked and cleared before the URI is validated, so an invalid URI
			// still deletes an existing file.
			if (CheckPathTo(pathTo) && ResourceLocation.IsURL(uriFrom))
			{
				ResourceLocation location = ResourceLocation.FromURL(uriFrom);

				location.BindProtocolProviderType();
				if (location.ProtocolProviderType == null)
				{
					if (_result == null)
					{
						WriteLog(notFoundProvider);
						_result = new ProcessResult(CreateLocMessage(notFoundProvider, notFoundProvider), false);
						return;
					}
				}
				else
				{
					// After queuing, the outcome arrives only through the DownloadError and
					// DownloadsEnded handlers.
					DownloadManager.Instance.Add(new Downloader(location, null, pathTo, 5), true);
				}

			}
			else
			{
				if (_result == null)
				{
					WriteLog(badUri);
					_result = new ProcessResult(CreateLocMessage(badUri, badUri), false);
				}
			}
		}

		public ProcessResult Download(string uriFrom, string pathTo)
		{
			_result = null;
			WriteLog(string.Format(downLoadUri, uriFrom));
			AddDownloadTask(uriFrom, pathTo);

			// There is no timeout. The loop exits only once an event, a check or a cancel sets
			// _result.
			while (_result == null)
			{
				string message = "";
				if (DownloadManager.Instance.Downloads.Count > 0)
				{
					// Only the first queued download is named, even if more are queued.
					message = string.Format(processInfo, Path.GetFileName(DownloadManager.Instance.Downloads[0].LocalFile));
				}
				else
				{
					message = endingDownload;
				}
				SendInfoMessage(new ProgressEventArgs(CreateLocMessage(message, message), DownloadManager.Instance.TotalProgress));
				Thread.Sleep(500);
			}
			
			return _result;
		}
	}
}
