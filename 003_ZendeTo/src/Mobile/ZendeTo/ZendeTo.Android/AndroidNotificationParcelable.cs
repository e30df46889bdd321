/*
 * Moves a Notification across Android parcel boundaries as four strings: title, body, sender and
 * JSON data. The exported CREATOR creator calls the private parcel constructor, which must read
 * the strings in the same order that WriteToParcel writes them.
 */
using Android.Runtime;
using Java.Interop;
using System;
using Android.OS;

namespace ZendeTo.Droid
{
	/// <summary>
	///  Java convention: Classes that implement IParcelable must also have a non-null static field called CREATOR, 
	///  of a type that implements the Android.OS.IParcelableCreator<T> interface.     
	/// </summary>
	public class AndroidNotificationParcelable : Java.Lang.Object, IParcelable
	{
        static readonly GenericParcelableCreator<AndroidNotificationParcelable> _creator = new GenericParcelableCreator<AndroidNotificationParcelable>((parcel) =>
        {
            return new AndroidNotificationParcelable(parcel);
        });
        /// <summary>
        /// Leaves vfNotification null. It exists to satisfy the new() constraint of
        /// GenericParcelableCreator, so set the property before the object is written to a parcel.
        /// </summary>
        public AndroidNotificationParcelable()
        {

        }
        AndroidNotificationParcelable(Android.OS.Parcel parcel)
        {
            // Reads are positional, so any change here needs the matching change in WriteToParcel.
            string title = parcel.ReadString();
            string body = parcel.ReadString();
            string from = parcel.ReadString();
            string jsonData = parcel.ReadString();
            Logger.Log(LogLevel.Info, "Creating Parcelable with json=" + jsonData);
            vfNotification = new Notification(title, body, from,jsonData , 0);
        }

        public Notification vfNotification { get; set; }

        public int DescribeContents()
        {
            return 0;
        }

        public void WriteToParcel(Android.OS.Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            // Throws if vfNotification or its Data is null.
            dest.WriteString(vfNotification.Title);
            dest.WriteString(vfNotification.Body);
            dest.WriteString(vfNotification.From);
            dest.WriteString(vfNotification.Data.GetJsonString());
        }

        [ExportField("CREATOR")]
        public static GenericParcelableCreator<AndroidNotificationParcelable> GetCreator()
        {
            return _creator;
        }
    }
}
