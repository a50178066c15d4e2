/*
 * Adds a Next extension that advances a non-generic enumerator and returns its current element.
 */
using System.Collections;

namespace Pridevio.GBS.Ses.Extensions
{
    public static class EnumeratorExtension
    {
        public static object Next(this IEnumerator enumerator)
        {
            enumerator.MoveNext();
            return enumerator.Current;
        }
    }
}
