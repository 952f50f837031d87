/*
 * Abstract node of a browsable folder tree that exposes display name, storage name and icon index,
 * lists its subfolders and documents, and accepts drag-and-drop onto itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Iveonik.Hubble
{
	public abstract class AbstractShellFolder
	{
		public abstract string DisplayName
		{
			get;
		}

		public abstract string DirectoryStorageName
		{
			get;
		}

		public abstract int IconIndex
		{
			get;
		}

		public abstract bool HasSubFolders
		{
			get;
		}

		public abstract IList<AbstractShellFolder> GetSubFolders();

		public abstract IList<RawDocument> GetFiles();

		public abstract IList<RawDocument> GetFilesAndFolders();

		public abstract bool CanTakeDroppedObject(DragEventArgs e);

		public abstract void TakeDroppedObject(IntPtr hWnd, DragEventArgs e);
	}
}
