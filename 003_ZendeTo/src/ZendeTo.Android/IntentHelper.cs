/*
 * Connects Android's contact picker to a callback. OpenContactPicker stores the callback in a
 * static field and starts a pick activity with request code 5. The activity's result handler is
 * expected to pass the result to ActivityResult, which reads the phone number and display name
 * from the returned URI and invokes the stored callback. Only one pending callback is held, so a
 * second picker request replaces the first. Empty strings stand for a cancelled pick or a failed
 * lookup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ZendeTo.Droid
{
    public class IntentHelper
    {
        /// <summary>
        /// Holds the single pending receiver as (phone, name); it is set by OpenContactPicker and
        /// read by ActivityResult.
        /// </summary>
        static Action<string, string> _callback;

        /// <summary>
        /// Lets the activity tell whether a result code belongs to this helper; the 5 must match
        /// the code passed in OpenContactPicker.
        /// </summary>
        public static bool IsMobileIntent(int code)
        {
            const int contactRequestCode = 5;
            return code == contactRequestCode;
        }

        static Activity CurrentActivity => Forms.Context as FormsAppCompatActivity;

        
        /// <summary>
        /// Does nothing if no picker was ever opened. Results with other request codes are ignored,
        /// so the callback only fires for the contact pick.
        /// </summary>
        public static void ActivityResult(int requestCode, Intent data)
        {
            Logger.Log(LogLevel.Debug, "In IntentHelper.ActivityResult");
            if (_callback == null) return;
            Logger.Log(LogLevel.Debug, "In IntentHelper.ActivityResult 2");

            //Contact Request Code
            const int contactRequestCode = 5;
            if (requestCode == contactRequestCode)
            {
                // A null intent is treated as a cancelled pick, and the caller still receives a
                // reply of two empty strings.
                if (data == null)
                {
                    Logger.Log(LogLevel.Debug, "Empty Contact Picker Intent.");
                    _callback("", "");
                    return;
                }
                
                // The returned array always has two entries, so indexing 0 and 1 cannot go out of
                // range.
                string[] contact = GetContactFromUri(data.Data);
                Logger.Log(LogLevel.Info, "Android Contact " + contact[0] + "," + contact[1]);
                _callback(contact[0], contact[1]); 
            }
        }
        
        /// <summary>
        /// Returns {phone, name}. A cursor with no rows, or any exception during the query, yields
        /// {"", ""}.
        /// </summary>
        static string[] GetContactFromUri(Android.Net.Uri contactUri)
        {
            try
            {
                // 1. Define the columns to retrieve 
                String[] projection = {ContactsContract.Contacts.InterfaceConsts.Id,
                    ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number, 
                    ContactsContract.Contacts.InterfaceConsts.DisplayName};

                // 2. Query the Contact Uri you got from the intent 
                using (ICursor cursor = Forms.Context.ContentResolver.Query( contactUri, projection, null, null, null))
                if (cursor.MoveToFirst())
                {
                    // 3. Retrieve the phone number and name from the cursor 
                    string id = cursor.GetString(cursor.GetColumnIndex(projection[0])); 
                    string phoneStr = cursor.GetString(cursor.GetColumnIndex(projection[1])); 
                    string nameStr = cursor.GetString(cursor.GetColumnIndex(projection[2]));
                    
                    Logger.Log(LogLevel.Info, id + ", " + phoneStr + ", " + nameStr);

                    // The order is phone first and name second, which is the order the callback
                    // parameters expect.
                    string[] ret = { phoneStr, nameStr };
                    return ret;
                }
                else
                {
                    string[] ret = { "", "" };
                    return ret;
                }

            }
            catch
            {
                string[] ret = { "", "" };
                return ret;                
            }

        }
        
        public static void OpenContactPicker(Action<string, string> callback)
        {
            // The callback is stored before the activity starts so it is already in place when the
            // result arrives.
            _callback = callback;
            Intent intent = new Intent(Intent.ActionPick);
            // The phone MIME type limits the picker to phone-number entries, so the returned URI
            // can be queried for a number column.
            intent.SetType("vnd.android.cursor.dir/phone_v2");
            CurrentActivity.StartActivityForResult(intent, 5);
        }  
    }
}
