/*
 * Exposes an Outlook attachment's name, path and size and saves it to disk, each through a
 * late-bound call on the wrapped object.
 */
namespace Iveonik.Hubble
{
    public class OutlookBindingAttachment : LateBindingObject
    {
        public OutlookBindingAttachment(LateBindingObject obj)
            : base(obj)
        {}

        public string FileName
        {
            // Any failure reading the name yields an empty string instead of an exception, unlike
            // the other members here.
            get { try { return (string)GetProperty("FileName"); } catch { return string.Empty; } }
        }

        public string PathName
        {
            get { return (string)GetProperty("PathName"); }
        }

        public int Size
        {
            get { return (int)GetProperty("Size"); }
        }

        public void SaveAsFile(string path)
        {
            this.InvokeMethod("SaveAsFile", path);
        }
    }
}
