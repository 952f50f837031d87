// Stand-in for WilsonProgramming's Win32_DriveInsertEventArgs (the WMI drive insert event's
// arguments). Callers only name the type.
using System;

namespace WilsonProgramming
{
    public class Win32_DriveInsertEventArgs : EventArgs
    {
    }
}
