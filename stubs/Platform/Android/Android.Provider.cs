// Stands in for Android.Provider (ContactsContract's tables and columns, PhoneDataKind, Settings) and
// Android.Database (ICursor). The contacts provider reads and writes the device's contacts (Platform.DeviceContacts).
using System;
using Android.Content;
using Platform;

namespace Android.Provider
{
    public enum PhoneDataKind
    {
        Custom = 0, Home = 1, Mobile = 2, Work = 3, FaxWork = 4, FaxHome = 5, Pager = 6, Other = 7, Callback = 8, Car = 9,
        CompanyMain = 10, Isdn = 11, Main = 12, OtherFax = 13, Radio = 14, Telex = 15, TtyTdd = 16, WorkMobile = 17,
        WorkPager = 18, Assistant = 19, Mms = 20
    }

    public static class ContactsContract
    {
        public const string Authority = "com.android.contacts";

        public static class Contacts
        {
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
            }
        }

        public static class RawContacts
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/raw_contacts");
            public static class InterfaceConsts
            {
                public const string AccountType = "account_type";
                public const string AccountName = "account_name";
            }
        }

        public static class Data
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/data");
            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string RawContactId = "raw_contact_id";
                public const string Mimetype = "mimetype";
                public const string Data1 = "data1";
                public const string Data2 = "data2";
                public const string Data3 = "data3";
            }
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
            }

            public static class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public static class InterfaceConsts
                {
                    public const string Number = "data1";
                    public const string Data1 = "data1";
                    public const string Data2 = "data2";
                }
            }
        }
    }

    public static class Settings
    {
        public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS";

        /// <summary>
        /// Android's canWrite reflects a special access the user grants on a settings screen, not a
        /// runtime permission check as here.
        /// </summary>
        public static class System
        {
            /// <summary>Whether the app may change system settings: granted like any other permission on this device.</summary>
            public static bool CanWrite(Context context)
                => DevicePermissions.Check("android.permission.WRITE_SETTINGS") == Android.Content.PM.Permission.Granted;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }
}
