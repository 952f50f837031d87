/*
 * Wraps an Outlook mail item, reading its identity, timestamps, subject, bodies and attachments by
 * name, and invoking SaveAs and Display on it. Every getter makes a fresh late-bound call and
 * casts the raw result. A type mismatch or a missing member therefore throws when the property is
 * read, and no value is cached. The two enums supply numeric values by their declaration order for
 * Save and BodyFormat.
 */
using System;
using System.Collections.Generic;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Members take implicit values 0 through 3 in this order, and BodyFormat casts the raw number
    /// by that position, so reordering them changes how results map.
    /// </summary>
    public enum OlBodyFormat
    {
        olFormatUnspecified,
        olFormatPlain,
        olFormatHTML,
        olFormatRichText
    };

    /// <summary>
    /// Implicit values run 0 through 10 in this order, and Save sends the enum value itself, so
    /// inserting or reordering members changes which format is requested.
    /// </summary>
    public enum OlSaveAsType
    {
        olTXT,
        olRTF,
        olTemplate,
        olMSG,
        olDoc,
        olHTML,
        olVCard,
        olVCal,
        olICal,
        olMSGUnicode,
        olMHTML
    };

    public class OutlookBindingMailItem : LateBindingObject
    {
        public string DisplayPath
        {
            get
            {
                // With folder path "Outlook:\X" and subject "Hi" this yields "Outlook:\X\Hi.msg".
                // An item built without a folder path gives "unknown\Hi.msg".
                return String.Format("{0}\\{1}.msg", _path, GetSubject());
            }
        }

        private string _internalPath = "unknown";
        public string InternalPath { get { return _internalPath; } set { _internalPath = value; } }

        /// <summary>
        /// Stays "unknown" when the single-argument constructor is used, because only the
        /// folder-path constructor sets it.
        /// </summary>
        private string _path = "unknown";

        public string EntryID
        {
            get { return GetEntryID(); }
        }

        public int Size
        {
            get { return GetSize(); }
        }

        public DateTime CreationTime
        {
            get { return GetDateTime("CreationTime"); }
        }

        public DateTime LastModificationTime
        {
            get { return GetDateTime("LastModificationTime"); }
        }

        public string Subject
        {
            get { return GetSubject(); }
        }

        public OutlookBindingMailItem(LateBindingObject obj)
            : base(obj)
        { }

        public OutlookBindingMailItem(LateBindingObject obj, string folderPath)
            : base(obj)
        {
            _path = folderPath;
        }

        private string GetEntryID()
        {
            return (string)GetProperty("EntryID");
        }

        private int GetSize()
        {
            return (int)GetProperty("Size");
        }

        private DateTime GetDateTime(string type)
        {
            return (DateTime)GetProperty(type);
        }

        private string GetSubject()
        {
            return (string)GetProperty("Subject");
        }

        public void Save(string filePath, OlSaveAsType type)
        {
            string methodName = "SaveAs";
            // SaveAs receives the target path and the format as two positional arguments, in that
            // order.
            object[] parameters = new System.Object[2];
            parameters[0] = filePath;
            parameters[1] = type;
            InvokeMethod(methodName, parameters);
        }

        public string HTMLBody
        {
            get { return (string)GetProperty("HTMLBody"); }
        }

        public string Body
        {
            get { return (string)GetProperty("Body") ; }
        }

        public OlBodyFormat BodyFormat
        {
            get { return (OlBodyFormat)GetProperty("BodyFormat"); }
        }

        /// <param name="modal">True to display the message in a window that modal to the parent Outlook window; False to display the message in a modeless window.</param>
        public void Display(bool modal)
        {
            string methodName = "Display";
            object[] parameters = new System.Object[1];
            parameters[0] = modal;
            InvokeMethod(methodName, parameters);
        }

        public IList<OutlookBindingAttachment> Attachments
        {
            get { return GetAttachments(); }
        }

        private IList<OutlookBindingAttachment> GetAttachments()
        {
            List<OutlookBindingAttachment> att = new List<OutlookBindingAttachment>();
            // Builds the list eagerly from the 1-based Attachments collection and re-reads Count
            // on each iteration. A mail item with no attachments gives an empty list.
            LateBindingObject attach = new LateBindingObject(GetProperty("Attachments"));
            for (int i = 1; i <= (int)attach.GetProperty("Count"); i++)
            {
                OutlookBindingAttachment attachment =
                    new OutlookBindingAttachment(new LateBindingObject(attach.GetProperty("Item", i)));
                att.Add(attachment);
            }
            return att;
        }
    }
}
