/*
 * Abstract base for converters that turn a named file into a list of text entities. Subclasses
 * implement the byte-array overload; the stream overload loads the whole stream into memory and
 * passes it to that overload.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralrilor.Digest
{
   public abstract class BaseFormatConverter : ErrorProcessor
    {
        readonly bool _DosFormattingRemoved = true;
        public bool DosFormattingRemoved { get { return this._DosFormattingRemoved; } }

        public BaseFormatConverter(bool dosFormattingEnabled)
        {
            this._DosFormattingRemoved = dosFormattingEnabled;
        }

        public abstract List<TextEntity> GetTextEntities(string filename, byte[] data);

        public virtual List<TextEntity> GetTextEntities(string filename, Stream data)
        {
            if (data.Length > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Can not process files with length more then " + int.MaxValue + " bytes");
            }
            byte[] buf = new byte[data.Length];
            // Rewinds first so the full content is read, wherever the caller left the stream
            // position.
            data.Position = 0;
            data.Read(buf, 0, (int)data.Length);
            return GetTextEntities(filename, buf);
        }
    }
}
