/*
 * Cancelable event data for UpdatesExist that wraps an UpdatesSettings built from the total size
 * and a description message.
 */
using System.ComponentModel;
using Ralrilor.Common;

namespace Ralrilor.Update
{
    public class UpdatesExistEventArgs:CancelEventArgs
    {
        public readonly UpdatesSettings UpdatesSettings;
        public UpdatesExistEventArgs(int Size,LocalizableMessage Description)
        {
            UpdatesSettings = new UpdatesSettings(Size,Description);
        }
    }
}
