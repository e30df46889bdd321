// Stands in for Java.Util: the Iterator that Org.Json's JSONObject.Keys() returns; and Java.Util.Concurrent,
// which the app imports without using it.
using System.Collections.Generic;

namespace Java.Util
{
    public interface IIterator
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
    }

    /// <summary>An iterator over strings (JSON keys); Next() returns a Java string peer that casts to string.</summary>
    internal class StringIterator : Java.Lang.Object, IIterator
    {
        readonly IEnumerator<string> items;
        bool hasNext;
        public StringIterator(IEnumerable<string> values) { items = values.GetEnumerator(); hasNext = items.MoveNext(); }
        public bool HasNext => hasNext;
        public Java.Lang.Object Next()
        {
            var value = new Java.Lang.String(items.Current);
            hasNext = items.MoveNext();
            return value;
        }
    }
}

namespace Java.Util.Concurrent
{
    internal static class ConcurrentNamespace { }
}

namespace Java.Lang
{
    /// <summary>A Java string peer; casts to and from string as in Mono.Android.</summary>
    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }
}
