using System;
using System.Collections.Generic;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Base class of morphological plugins: MorphoLoader creates every public direct subclass
    /// found in morph*.dll and appends the engines it creates
    /// </summary>
    public abstract class MorphoEngineCreator
    {
        /// <summary>
        /// Creates all engines of plugin
        /// </summary>
        public abstract IEnumerable<AbstractMorphoEngine> CreateAllEngines();
    }
}
