/*
 * Holds an update size and its own copy of a description message, with the size appended to that
 * copy as a text parameter.
 */
using Ralrilor.Common;

namespace Ralrilor.Update
{
    public class UpdatesSettings
    {
        public readonly int Size;
        public readonly LocalizableMessage Description;
        public UpdatesSettings(int size, LocalizableMessage description)
        {
            Size = size;
            // A null description throws here.
            Description = description.Clone() as LocalizableMessage;
            Description.Parameters.Add(Size.ToString());
        }
    }
}
