using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib_IQ_EoL
{
    public static class ListExtensions
    {
        //Finds indexes of all items in a List based on a predicate
        public static IEnumerable<int> FindIndices<T>(this IList<T> list, Func<T, bool> predicate)
        {
            return list.Select((item, index) => new { item, index }).Where(x => predicate(x.item)).Select(x => x.index);
        }
    }
}
