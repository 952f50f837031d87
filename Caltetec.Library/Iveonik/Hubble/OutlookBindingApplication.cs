using System.Linq;
using System.Runtime.InteropServices;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Provides a start point for working with Outlook objects
    /// </summary>
    /// <remarks>Derived from the <see cref="LateBindingObject" /> class</remarks>
    public class OutlookBindingApplication : LateBindingObject
    {
        private OutlookBindingApplication(LateBindingObject obj)
            : base(obj)
        { }
        /// <summary>
        /// Gets an interface to running instance of Outlook application 
        /// </summary>
        /// <remarks>Be sure to call Marshal.ReleaseComObject before exiting the application to detach from the running Outlook instance </remarks> 
        /// <returns>An instance of the <see cref="LateBindingObject" /> class that represents running Outlook application object</returns>
        public static LateBindingObject GetAppThroughMarshal()
        {
            LateBindingObject appObj;
            try
            {
                // Attaches to a running Outlook only; none is started.
                object app = Marshal.GetActiveObject("Outlook.Application");
                appObj = new LateBindingObject(app);
            }
            catch
            {
                // Any failure, such as Outlook not running, gives null instead of an exception.
                appObj = null;
            }
            return appObj;
        }
    }
}
