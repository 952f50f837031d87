using System;

namespace Ralrilor.Common
{
    /// <summary>
    /// В файле описывается делэгат - метод обратного вызова для 
    /// событий LogWriteEvent.
    /// </summary>
    public delegate void LogWriteEventHandler(Object sender, LoggerMessage message);
}
