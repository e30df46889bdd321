// Stands in for Java.Nio: ByteBuffer, as the WebRTC binding (002_Multiplatform) names it.
using System;
using Android.Runtime;

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        public ByteBuffer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
