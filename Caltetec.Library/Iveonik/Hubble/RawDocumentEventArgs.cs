/*
 * Event data carrying one RawDocument, with the delegate type used by the extractor change and
 * deletion events.
 */
using System;

namespace Iveonik.Hubble
{
	public class RawDocumentEventArgs : EventArgs
	{
		public RawDocument RawDocument;

		public RawDocumentEventArgs()
		{
		}

		public RawDocumentEventArgs(RawDocument doc)
		{
			this.RawDocument = doc;
		}

	}
	public delegate void RawDocumentEventHandler(object sender, RawDocumentEventArgs args);
}
