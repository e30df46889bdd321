/*
 * Reads and writes the Android contacts provider for the shared IContacts interface, and the
 * assembly attribute registers it with Xamarin.Forms' DependencyService. ChooseContact opens a
 * picker and turns its callback into a task, keeping the picked contact for SelectedContact.
 * GetAllContacts walks the provider's Data table and groups its rows into VFContact objects with
 * name and phone entries, tagging each phone with its row id as NativeId. SaveContact turns a
 * VFContact back into one batch of content provider operations, using those row ids to update or
 * delete rows of an existing raw contact, or inserting a new raw contact with linked rows. The two
 * MapPhoneType overloads convert phone types in both directions for reading and writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Android;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Newtonsoft.Json.Linq;
using ZendeTo;
using Xamarin.Forms;
using Xamarin.FormsBook.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.Contacts))]

namespace ZendeTo.Droid
{
    public class Contacts : IContacts
    {
        /// <summary>
        /// Holds the contact from the most recent picker callback. ChooseContact resets it to null,
        /// and only that callback sets it, so SelectedContact stays null until the picker returns.
        /// </summary>
        VFContact lastContact = null;
        public VFContact SelectedContact { get { return lastContact; } }

        public System.Threading.Tasks.Task<string> ChooseContact()
        {
            // Cleared first so a caller never sees the previous pick while a new one is pending.
            lastContact = null;
            // The completion source bridges the picker's callback to an awaitable task. The task
            // completes only when the callback runs or opening the picker throws; if the callback
            // never runs, it stays pending.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<String>();
            try
            {
                IntentHelper.OpenContactPicker((phone, name) =>
                {
                    Logger.Log(LogLevel.Info, "Returned Contact: " + name + "," + phone);
                    lastContact = new VFContact(name, phone);
                    // The caller receives only the phone number; the name is available through
                    // SelectedContact. A second call of this callback would make SetResult throw,
                    // because a completion source can be completed only once.
                    tcs.SetResult(phone);
                });

            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Error while openning contact picker: " + ex.Message);
                // A failure to open the picker completes the task with an empty string instead of
                // faulting it, so callers must treat "" as no selection.
                tcs.SetResult("");
            }
            return tcs.Task;
        }
        /// <summary>
        /// Reads every row of the Data table in one pass and builds one VFContact per raw contact,
        /// keeping only name and phone rows. The method contains no await, so all of the work runs
        /// synchronously before the task is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<VFContact>> GetAllContacts()
        {

            Android.App.Activity activity = Xamarin.FormsBook.Platform.Android.Toolkit.Activity;
            ObservableCollection<VFContact> contactlist = new ObservableCollection<VFContact>();
            VFContact c = null;
            // Sorting by raw contact id, then row id, places all rows of one raw contact next to
            // each other, so the loop only needs to track the current contact. For example, rows
            // (raw 5, id 10, name), (raw 5, id 11, phone) and (raw 7, id 12, phone) give two
            // contacts: 5 with a name and one phone, and 7 with one phone.
            string sortOrder = ContactsContract.Data.InterfaceConsts.RawContactId + ", " + ContactsContract.Data.InterfaceConsts.Id;

                // A null projection and a null selection return all columns of all rows. The using
                // block disposes the cursor even if reading throws.
                using (ICursor cur = activity.ContentResolver.Query(ContactsContract.Data.ContentUri, null, null, null, sortOrder))
                {
                    if (cur != null)
                    {
                        while (cur.MoveToNext())
                        {
                            // Each row is handled inside its own try, so a row that fails to read
                            // is logged and skipped and the loop moves on to the next row.
                            try
                            {
                                String mime = cur.GetString(cur.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Mimetype));
                                // Rows of other kinds, such as email, are skipped before any
                                // contact is created. As a result, a raw contact with neither a
                                // name row nor a phone row does not appear in the list.
                                if (mime != ContactsContract.CommonDataKinds.StructuredName.ContentItemType && mime != ContactsContract.CommonDataKinds.Phone.ContentItemType)
                                    continue;
                                String rowid = cur.GetString(cur.GetColumnIndex(ContactsContract.Data.InterfaceConsts.Id));
                                String id = cur.GetString(cur.GetColumnIndex(ContactsContract.Data.InterfaceConsts.RawContactId));
                                String name = cur.GetString(cur.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName));
                                // On phone rows, data1 holds the number. On name rows it holds the
                                // display name and is used here only in the log line.
                                String data = cur.GetString(cur.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1));
                                // On name rows, data2 and data3 are the given and family names. On
                                // phone rows, the same columns hold the type and a label, which
                                // this loop ignores.
                                string fname = cur.GetString(cur.GetColumnIndex("data2"));
                                string lname = cur.GetString(cur.GetColumnIndex("data3"));
                                // Nulls are turned into empty strings so the Length checks and the
                                // string concatenations below cannot throw.
                                if (fname == null)
                                    fname = "";
                                if (lname == null)
                                    lname = "";
                                if (name == null)
                                    name = "";
                                // A new contact starts on the first kept row and then each time
                                // the raw contact id differs from the current contact's Id. This
                                // relies on the sort order to keep each contact's rows adjacent.
                                if (c == null)
                                {
                                    c = new VFContact(id, "", "", "");
                                    contactlist.Add(c);
                                }
                                else if (c.Id != id)
                                {
                                    c = new VFContact(id, "", "", "");
                                    contactlist.Add(c);
                                }
                                Logger.Log(LogLevel.Info, "Name: " + name + "," + fname + "," + lname + "," + data + "," + mime + "," + id + "," + rowid);

                                if (mime == ContactsContract.CommonDataKinds.StructuredName.ContentItemType)
                                {
                                    Logger.Log(LogLevel.Info, "[" + c.FirstName + "," + c.LastName + "]");
                                    // Explicit given and family names take priority. Only when
                                    // both are empty does the code fall back to splitting the
                                    // display name.
                                    if (fname.Length > 0 || lname.Length > 0)
                                    {
                                        c.FirstName = fname;
                                        c.LastName = lname;
                                        Logger.Log(LogLevel.Info, "Set Contact Name " + id + ": " + fname + "," + lname);
                                    }
                                    else
                                    {
                                        Logger.Log(LogLevel.Info, "#0#");
                                        Logger.Log(LogLevel.Info, "#" + name.Length + "#");
                                        if (name.Length > 0)
                                        {
                                            Logger.Log(LogLevel.Info, "#1#");
                                            // The display name is split on single spaces, and only
                                            // the first two pieces are used. For example, "Ann Lee
                                            // Smith" gives first "Ann" and last "Lee", so "Smith"
                                            // is dropped. "Ann" alone gives last "".
                                            var item = name.Split(new string[] { " " }, StringSplitOptions.None);
                                            Logger.Log(LogLevel.Info, "#2#");
                                            fname = item[0];
                                            Logger.Log(LogLevel.Info, "#3#");
                                            if (item.Length > 1)
                                                lname = item[1];
                                            else
                                                lname = "";
                                            Logger.Log(LogLevel.Info, "#4#");
                                            c.FirstName = fname;
                                            Logger.Log(LogLevel.Info, "#5#");
                                            c.LastName = lname;
                                            Logger.Log(LogLevel.Info, "Set Contact Name " + id + " from DisplayName: " + fname + "," + lname);
                                        }
                                        Logger.Log(LogLevel.Info, "#*#");
                                    }
                                }
                                else if (mime == ContactsContract.CommonDataKinds.Phone.ContentItemType)
                                {
                                    // On phone rows, data2 is the Android type code. It is cast to
                                    // PhoneDataKind and mapped to the shared enum, and unknown
                                    // codes become Other.
                                    int type = cur.GetInt(cur.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2));
                                    ContactPhoneEntry cpe = new ContactPhoneEntry(MapPhoneType((PhoneDataKind)type), data);
                                    // The row id is kept as NativeId so SaveContact can later
                                    // update or delete exactly this phone row.
                                    cpe.NativeId = rowid;
                                    c.PhoneNumbers.Add(cpe);

                                    Logger.Log(LogLevel.Info, "Add Contact Phone contactId=" + id + ": label=" + type + ", phone=" + data + ", rowid=" + rowid);
                                }


                            }
                            catch (Exception ex)
                            {
                                Logger.Log(LogLevel.Info, "Contact Error: " + ex.Message);
                            }
                        }
                        // The cursor is closed here after the loop, and the using block closes it
                        // again on exit.
                        cur.Close();
                    }
                }
            return contactlist;
        }

        /// <summary>
        /// Lists the phone types offered for selection, 21 entries in all. iPhone has no Android
        /// counterpart in MapPhoneType, so a number saved with that type is written as Other and is
        /// read back as Other.
        /// </summary>
        public List<ContactPhoneEntryType> GetValidContactPhoneEntryTypes()
        {
            return new List<ContactPhoneEntryType>()
            {
                ContactPhoneEntryType.Home,
                ContactPhoneEntryType.HomeFax,
                ContactPhoneEntryType.iPhone,
                ContactPhoneEntryType.Main,
                ContactPhoneEntryType.Mobile,
                ContactPhoneEntryType.Other,
                ContactPhoneEntryType.Pager,
                ContactPhoneEntryType.Work,
                ContactPhoneEntryType.WorkFax,
                ContactPhoneEntryType.Custom,
                ContactPhoneEntryType.Callback,
                ContactPhoneEntryType.Car,
                ContactPhoneEntryType.CompanyMain,
                ContactPhoneEntryType.Isdn,
                ContactPhoneEntryType.Mms,
                ContactPhoneEntryType.OtherFax,
                ContactPhoneEntryType.Radio,
                ContactPhoneEntryType.Telex,
                ContactPhoneEntryType.TtyTdd,
                ContactPhoneEntryType.WorkMobile,
                ContactPhoneEntryType.WorkPager
            };
        }


        /// <summary>
        /// Converts an Android phone type to the shared enum, case by case. Any kind not listed in
        /// the switch falls through to Other.
        /// </summary>
        public static ContactPhoneEntryType MapPhoneType(PhoneDataKind type)
        {

            switch (type)
            {
                case PhoneDataKind.Custom:
                    return ContactPhoneEntryType.Custom; 
                case PhoneDataKind.Assistant:
                    return  ContactPhoneEntryType.Assistant;
                case PhoneDataKind.Callback:
                    return  ContactPhoneEntryType.Callback;
                case PhoneDataKind.Car:
                    return  ContactPhoneEntryType.Car;
                case PhoneDataKind.CompanyMain:
                    return  ContactPhoneEntryType.CompanyMain;
                case PhoneDataKind.FaxHome:
                    return  ContactPhoneEntryType.HomeFax;
                case PhoneDataKind.FaxWork:
                    return  ContactPhoneEntryType.WorkFax;
                case PhoneDataKind.Home:
                    return  ContactPhoneEntryType.Home;
                case PhoneDataKind.Isdn:
                    return  ContactPhoneEntryType.Isdn;
                case PhoneDataKind.Main:
                    return  ContactPhoneEntryType.Main;
                case PhoneDataKind.Mms:
                    return  ContactPhoneEntryType.Mms;
                case PhoneDataKind.Mobile:
                    return  ContactPhoneEntryType.Mobile;
                case PhoneDataKind.Other:
                    return  ContactPhoneEntryType.Other;
                case PhoneDataKind.OtherFax:
                    return  ContactPhoneEntryType.OtherFax;
                case PhoneDataKind.Pager:
                    return  ContactPhoneEntryType.Pager;
                case PhoneDataKind.Radio:
                    return  ContactPhoneEntryType.Radio;
                case PhoneDataKind.Telex:
                    return  ContactPhoneEntryType.Telex;
                case PhoneDataKind.TtyTdd:
                    return  ContactPhoneEntryType.TtyTdd;
                case PhoneDataKind.Work:
                    return  ContactPhoneEntryType.Work;
                case PhoneDataKind.WorkMobile:
                    return  ContactPhoneEntryType.WorkMobile;
                case PhoneDataKind.WorkPager:
                    return  ContactPhoneEntryType.WorkPager;
                        
            }
            return ContactPhoneEntryType.Other;

        }

        /// <summary>
        /// Converts a shared phone type back to an Android kind for writing. Types without a case,
        /// such as iPhone, fall through to Other.
        /// </summary>
        public static PhoneDataKind MapPhoneType(ContactPhoneEntryType type)
        {
            switch (type)
            {
                case ContactPhoneEntryType.Custom:
                    return PhoneDataKind.Custom;
                case ContactPhoneEntryType.Assistant:
                    return PhoneDataKind.Assistant;
                case ContactPhoneEntryType.Callback:
                    return PhoneDataKind.Callback;
                case ContactPhoneEntryType.Car:
                    return PhoneDataKind.Car;
                case ContactPhoneEntryType.CompanyMain:
                    return PhoneDataKind.CompanyMain;
                case ContactPhoneEntryType.HomeFax:
                    return PhoneDataKind.FaxHome;
                case ContactPhoneEntryType.WorkFax:
                    return PhoneDataKind.FaxWork;
                case ContactPhoneEntryType.Home:
                    return PhoneDataKind.Home;
                case ContactPhoneEntryType.Isdn:
                    return PhoneDataKind.Isdn;
                case ContactPhoneEntryType.Main:
                    return PhoneDataKind.Main;
                case ContactPhoneEntryType.Mms:
                    return PhoneDataKind.Mms;
                case ContactPhoneEntryType.Mobile:
                    return PhoneDataKind.Mobile;
                case ContactPhoneEntryType.Other:
                    return PhoneDataKind.Other;
                case ContactPhoneEntryType.OtherFax:
                    return PhoneDataKind.OtherFax;
                case ContactPhoneEntryType.Pager:
                    return PhoneDataKind.Pager;
                case ContactPhoneEntryType.Radio:
                    return PhoneDataKind.Radio;
                case ContactPhoneEntryType.Telex:
                    return PhoneDataKind.Telex;
                case ContactPhoneEntryType.TtyTdd:
                    return PhoneDataKind.TtyTdd;
                case ContactPhoneEntryType.Work:
                    return PhoneDataKind.Work;
                case ContactPhoneEntryType.WorkMobile:
                    return PhoneDataKind.WorkMobile;
                case ContactPhoneEntryType.WorkPager:
                    return PhoneDataKind.WorkPager;
  
            }
            return PhoneDataKind.Other;
        }

        /// <summary>
        /// Builds a list of content provider operations and applies them together in one ApplyBatch
        /// call. A non-empty contact.Id selects the path that edits an existing raw contact; an
        /// empty Id creates a new one. It returns true when the batch is applied and false when
        /// applying it throws. contact.Id and each NativeId are read outside the try, so they must
        /// not be null.
        /// </summary>
        public bool SaveContact(VFContact contact)
        {
            List<Android.Content.ContentProviderOperation> ops = new List<Android.Content.ContentProviderOperation>();  

            if (contact.Id.Length > 0)
            {
                Logger.Log(LogLevel.Info, "Updating Existing Contact " + contact.Id);
                // The two placeholders are bound in order to the raw contact id and the name mime
                // type, so the selection matches only that contact's name row.
                String where = ContactsContract.Data.InterfaceConsts.RawContactId + " = ? AND " + ContactsContract.Data.InterfaceConsts.Mimetype + " = ? ";
                string[] wherevars = new String[] {
                        contact.Id,
                        ContactsContract.CommonDataKinds.StructuredName.ContentItemType
                };

                ContentProviderOperation.Builder cpo;
                // This query only checks whether a name row exists, and the answer decides between
                // updating that row and inserting a new one.
                using (ICursor nameRow = Xamarin.FormsBook.Platform.Android.Toolkit.Activity.ContentResolver.Query(ContactsContract.Data.ContentUri, null, where, wherevars, null))
                {
                    if (nameRow != null && nameRow.MoveToFirst())
                    {
                        cpo = ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri);
                        cpo.WithSelection(where, wherevars);
                    }
                    else
                    {
                        // A contact without a name row (a phone only) gets one
                        cpo = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                        cpo.WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, contact.Id);
                        cpo.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.StructuredName.ContentItemType);
                    }
                }
                // Both the update and the insert write the given and family names into data2 and
                // data3, the same columns GetAllContacts reads them from.
                cpo.WithValue(ContactsContract.Data.InterfaceConsts.Data2, contact.FirstName);
                cpo.WithValue(ContactsContract.Data.InterfaceConsts.Data3, contact.LastName);
                ops.Add(cpo.Build());
               
                foreach (ContactPhoneEntry cpe in contact.PhoneNumbers)
                {
                    // An entry with a NativeId refers to an existing row. Selecting by both row id
                    // and phone mime type ensures that only that phone row is deleted or updated.
                    if (cpe.NativeId.Length > 0)
                    {
                        where = ContactsContract.Data.InterfaceConsts.Id + " = ? AND " + ContactsContract.Data.InterfaceConsts.Mimetype + " = ? ";

                        wherevars = new String[] {
                                cpe.NativeId,
                                ContactsContract.CommonDataKinds.Phone.ContentItemType
                        };
                        if (cpe.MarkedForDelete == true)
                        {
                            Logger.Log(LogLevel.Info, "Deleting Phone Record from Contact " + cpe.NativeId + ", " + cpe.PhoneNumber);
                            cpo = ContentProviderOperation.NewDelete(ContactsContract.Data.ContentUri);
                            cpo.WithSelection(where, wherevars);
                            ops.Add(cpo.Build());
                        }
                        else
                        {
                            Logger.Log(LogLevel.Info, "Updating Existing Contact Phone Record " + cpe.NativeId + ", " + cpe.PhoneNumber);
                            cpo = ContentProviderOperation.NewUpdate(ContactsContract.Data.ContentUri);
                            cpo.WithSelection(where, wherevars);
                            cpo.WithValue(ContactsContract.Data.InterfaceConsts.Data1, cpe.PhoneNumber);
                            // The phone type is converted back to its Android integer code before
                            // it is stored in data2.
                            cpo.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2, (int)(ZendeTo.Droid.Contacts.MapPhoneType(cpe.Type)));
                            ops.Add(cpo.Build());
                        }

                    }
                    else
                    {
                        // An entry with no NativeId was never stored. If it is also marked for
                        // deletion, nothing is written for it.
                        if (cpe.MarkedForDelete == false)
                        {
                            Logger.Log(LogLevel.Info, "Add phone record to existing Contact " + cpe.NativeId + ", " + cpe.PhoneNumber);
                            cpo = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                            cpo.WithValue(ContactsContract.Data.InterfaceConsts.RawContactId, contact.Id);
                            cpo.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Phone.ContentItemType);
                            cpo.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1, cpe.PhoneNumber);
                            cpo.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2, (int)(ZendeTo.Droid.Contacts.MapPhoneType(cpe.Type)));

                            ops.Add(cpo.Build());
                        }
                    }
                }
            }
            else
            {
                Logger.Log(LogLevel.Info, "Adding new Contact " + contact.Id);
                // Operation 0 inserts the raw contact with a null account type and account name.
                // Its position matters, because later operations refer to it by index.
                ContentProviderOperation.Builder cpo = ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri);
                cpo.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountType, null);
                cpo.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountName, null);
                ops.Add(cpo.Build());

                cpo = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                // A back-reference to index 0 fills RawContactId with the id that operation 0
                // produces when the batch runs. Moving the raw contact insert out of first place
                // would link these rows to the wrong result.
                cpo.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0);
                cpo.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.StructuredName.ContentItemType);
                cpo.WithValue(ContactsContract.Data.InterfaceConsts.Data3, contact.LastName);
                cpo.WithValue(ContactsContract.Data.InterfaceConsts.Data2, contact.FirstName);


                ops.Add(cpo.Build());
                
                foreach (ContactPhoneEntry cpe in contact.PhoneNumbers)
                {
                    // Entries marked for deletion are skipped, because a new contact has no stored
                    // rows to remove.
                    if (cpe.MarkedForDelete == false)
                    {
                        cpo = ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri);
                        cpo.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0);
                        cpo.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype, ContactsContract.CommonDataKinds.Phone.ContentItemType);
                        cpo.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1, cpe.PhoneNumber);
                        cpo.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data2, (int)(ZendeTo.Droid.Contacts.MapPhoneType(cpe.Type)));

                        ops.Add(cpo.Build());
                    }
                }
            }
            Android.App.Activity activity = Xamarin.FormsBook.Platform.Android.Toolkit.Activity;
            try  
            {
                // The per-operation results are not inspected. Success is judged only by
                // ApplyBatch returning without an exception.
                ContentProviderResult[] results= activity.ContentResolver.ApplyBatch(ContactsContract.Authority, ops);  
                return true;
            }  
            catch (Exception e)
            {  
                // Every failure of the batch is logged and reported as false, so the caller learns
                // only that the save did not succeed.
                Logger.Log(LogLevel.Error, "SaveContact failed: " + e.Message);
                return false;
            }
        }

        void NativeAddContact(VFContact vfcontact)
        {
        }
    }
}
