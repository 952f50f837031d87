/*
 * Contract for a blocking download that reports progress through an event.
 */
using System;
using Ralrilor.Common;

namespace Ralrilor.Network
{
	public interface IDownloader 
	{
		ProcessResult Download(string uriFrom, string pathTo);
		event ProgressEventHandler Progress;
	}
}
