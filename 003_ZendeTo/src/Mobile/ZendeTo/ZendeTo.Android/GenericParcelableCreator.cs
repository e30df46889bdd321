/*
 * Adapts a C# delegate to Android's IParcelableCreator, so a parcelable type supplies only the
 * code that rebuilds one instance from a parcel.
 */
using Android.OS;
using Java.Interop;
using Java.Lang;
using System;

namespace ZendeTo.Droid
{
    public class GenericParcelableCreator<T> : Java.Lang.Object, IParcelableCreator
        where T : Java.Lang.Object, new()
    {

        private readonly Func<Android.OS.Parcel, T> _createFunc;

        public GenericParcelableCreator(Func<global::Android.OS.Parcel, T> createFromParcelFunc)
        {
            _createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(Android.OS.Parcel parcel)
        {
            return _createFunc(parcel);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            // The elements start as null, and Android fills them itself.
            return new T[size];
        }
    }
}
