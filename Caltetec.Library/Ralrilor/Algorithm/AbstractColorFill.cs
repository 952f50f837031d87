/*
 * Base for algorithms that group the cells of a 2D field equal to a given value into areas.
 */
using System.Collections.Generic;

namespace Ralrilor.Algorithm
{
    public abstract class AbstractColorFill<T>
    {
        protected readonly T[,] _field;

        public abstract List<IIndexArea> GetAreas(T groupingValue);

        protected AbstractColorFill(T[,] field)
        {
            _field = field;
        }
    } 

}
