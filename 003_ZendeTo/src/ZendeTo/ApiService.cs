using System;
using System.IO;
using System.Collections.Generic;

namespace ZendeTo
{
    public class NameValueItem
    {
        public string Name;
        public string Value;

        public NameValueItem(string n, string v)
        {
            Name = n;
            Value = v;
        }
    }

    public static class StreamExtensions
    {
        public static byte[] ReadAllBytes(this Stream instream)
        {
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
