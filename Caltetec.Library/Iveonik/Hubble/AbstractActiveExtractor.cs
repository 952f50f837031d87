/*
 * Base for extractors that push change and deletion notices: derived classes call
 * OnRawDocumentChanged or OnRawDocumentDeleted, which raise the matching event with this extractor
 * as sender and do nothing when nobody subscribes.
 */
using System.Windows.Forms;

namespace Iveonik.Hubble
{
	public abstract class AbstractActiveExtractor : AbstractExtractor
	{
		public event RawDocumentEventHandler RawDocumentChanged;
		public event RawDocumentEventHandler RawDocumentDeleted;

		public AbstractActiveExtractor(AbstractDataProvider dataProvider) : base(dataProvider)
		{
		}

		protected virtual void OnRawDocumentChanged(RawDocumentEventArgs args)
		{
			if (RawDocumentChanged != null)
			{
				RawDocumentChanged(this, args);
			}
		}

		protected virtual void OnRawDocumentDeleted(RawDocumentEventArgs args)
		{
			if (RawDocumentDeleted != null)
			{
				RawDocumentDeleted(this, args);
			}
		}
	}
}
