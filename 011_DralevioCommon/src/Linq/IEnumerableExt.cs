/*
 * Extension methods turn a sequence into a list or an array. When the input already has the wanted
 * shape, the input itself is returned; otherwise it is copied.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Common.Linq
{
    // ----------------------------------------------------------------------
    public static class IEnumerableExt
    {
        // ------------------------------------------------------------------
        public static IList<T> AsList<T>(this IEnumerable<T> data)
        {
            // The caller's own list comes back when possible, so changes made through the result
            // reach the original collection.
            var ret = data as IList<T>;
            if ( ret == null )
            {
                ret = new List<T>(data);
            }
            return ret;
        }

        // ------------------------------------------------------------------
        public static T[] AsArray<T>(this IEnumerable<T> data)
        {
            var ret = data as T[];
            if ( ret != null )
            {
                return ret;
            }

            // A collection knows its count, so one CopyTo fills an exactly sized array without
            // enumerating.
            var coll = data as ICollection<T>;
            if ( coll != null )
            {
                ret = new T[coll.Count];
                coll.CopyTo(ret, 0);
                return ret;
            }

            // Other sequences are enumerated twice: once by Count to size the array, then again to
            // fill it.
            var count = data.Count();
            ret = new T[count];
            var index = 0;
            foreach ( var item in data )
            {
                ret[index++] = item;
            }
            return ret;
        }
    }
}
