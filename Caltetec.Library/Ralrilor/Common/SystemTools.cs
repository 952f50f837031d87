/*
 * Reports whether the current Windows identity is in the built-in Administrators role, through a
 * single instance created on first use. The role check runs again on every read of AmIAnAdmin.
 */
using System.Security.Principal;

namespace Ralrilor.Common
{
    public class SystemTools
    {
        private SystemTools() {}
        private static SystemTools _systemTools;

        public static SystemTools Instance
        {
            get
            {
                if(_systemTools == null) _systemTools = new SystemTools();
                return _systemTools;
            }
        }

        public bool AmIAnAdmin
        {
            get
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }    
        }
    }
}
