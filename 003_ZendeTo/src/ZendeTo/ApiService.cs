/*
 * Helpers for raw data: a plain name/value pair, and stream extensions that turn a stream or a
 * media-plugin photo into a byte array. The photo path rotates the image for external storage,
 * reads the result through ReadAllBytes, and disposes both the MediaFile and the rotated stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Plugin.Media.Abstractions;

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
            // A MemoryStream skips the copy, and ToArray returns its whole buffer whatever its
            // Position. Any other stream is copied from its current position to the end.
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>A taken or picked photo's bytes, rotated for external storage; the file and its stream are released.</summary>
        public static byte[] ReadRotatedBytes(this MediaFile file)
        {
            using (file)
            using (Stream rotated = file.GetStreamWithImageRotatedForExternalStorage())
                return rotated.ReadAllBytes();
        }
    }
}
