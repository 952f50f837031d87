/*
 * Abstract contract for splitting a named byte buffer into the data entities it contains.
 */
using System.Collections.Generic;

namespace Ralrilor.Digest
{
    internal abstract class BaseExtractor : ErrorProcessor
    {
        public abstract List<DataEntity> GetDataEntities(string filename, byte[] data);

    }
}
