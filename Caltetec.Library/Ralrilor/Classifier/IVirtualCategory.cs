/*
 * Category that also carries a collection of referenced categories.
 */
using System.Collections.Generic;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    public interface IVirtualCategory : ICategory
    {
        ICollection<ICategory> References { get; }
    }
}
