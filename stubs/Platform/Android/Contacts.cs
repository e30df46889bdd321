// The device's contacts, which no outside package gives here: a JSON file in the device folder (contacts.json),
// read and written by the contacts provider (ContentResolver.Query / ApplyBatch on ContactsContract) and listed by
// the contact picker. File shape: [{"id":"1","firstName":"Awa","lastName":"Diop",
//   "phones":[{"id":"2","number":"771234567","type":2}]}]  (type: PhoneDataKind; ids unique across the file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Newtonsoft.Json;

namespace Platform
{
    internal static class DeviceContacts
    {
        public class PhoneEntry
        {
            [JsonProperty("id")] public string Id;
            [JsonProperty("number")] public string Number;
            [JsonProperty("type")] public int Type = 2;
        }

        public class Contact
        {
            [JsonProperty("id")] public string Id;
            [JsonProperty("firstName")] public string FirstName = "";
            [JsonProperty("lastName")] public string LastName = "";
            [JsonProperty("phones")] public List<PhoneEntry> Phones = new List<PhoneEntry>();
            [JsonIgnore] public string DisplayName => (FirstName + " " + LastName).Trim();
        }

        static readonly object sync = new object();
        static string FilePath => Path.Combine(Phone.Folder, "contacts.json");

        static List<Contact> Load()
        {
            if (!File.Exists(FilePath)) return new List<Contact>();
            return JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(FilePath)) ?? new List<Contact>();
        }

        static void Save(List<Contact> contacts) => File.WriteAllText(FilePath, JsonConvert.SerializeObject(contacts, Formatting.Indented));

        static int NextId(List<Contact> contacts)
        {
            var ids = contacts.Select(c => c.Id).Concat(contacts.SelectMany(c => c.Phones.Select(p => p.Id)))
                .Select(i => int.TryParse(i, out var n) ? n : 0);
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>A row of the Data table: a contact's name or one of its phones.</summary>
        class Row
        {
            public Contact Contact;
            public PhoneEntry Phone;
            public Dictionary<string, string> Values = new Dictionary<string, string>();
        }

        /// <summary>
        /// A name row's id is "n" followed by the contact's id, so, unlike Android's numeric data
        /// row ids, it cannot be read as a number.
        /// </summary>
        static string NameRowId(Contact c) => "n" + c.Id;

        static List<Row> Rows(List<Contact> contacts)
        {
            var rows = new List<Row>();
            foreach (var c in contacts)
            {
                var name = new Row { Contact = c };
                name.Values["_id"] = NameRowId(c);
                name.Values["raw_contact_id"] = c.Id;
                name.Values["contact_id"] = c.Id;
                name.Values["mimetype"] = ContactsContract.CommonDataKinds.StructuredName.ContentItemType;
                name.Values["display_name"] = c.DisplayName;
                name.Values["data1"] = c.DisplayName;
                name.Values["data2"] = c.FirstName;
                name.Values["data3"] = c.LastName;
                rows.Add(name);
                foreach (var p in c.Phones)
                {
                    var row = new Row { Contact = c, Phone = p };
                    row.Values["_id"] = p.Id;
                    row.Values["raw_contact_id"] = c.Id;
                    row.Values["contact_id"] = c.Id;
                    row.Values["mimetype"] = ContactsContract.CommonDataKinds.Phone.ContentItemType;
                    row.Values["display_name"] = c.DisplayName;
                    row.Values["data1"] = p.Number;
                    row.Values["data2"] = p.Type.ToString();
                    row.Values["data3"] = null;
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Rows matching a selection of the form "col = ? AND col = ?".</summary>
        static IEnumerable<Row> Select(IEnumerable<Row> rows, string selection, string[] args)
        {
            if (string.IsNullOrWhiteSpace(selection)) return rows;
            // Only selections of "column = ?" parts joined by AND are understood: the text before
            // each '=' is taken as a column and compared, as a string, with the argument in the
            // same position, whereas Android's provider accepts full SQL.
            var columns = selection.Split(new[] { " AND ", " and " }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=')[0].Trim()).ToArray();
            return rows.Where(r => columns.Select((col, i) => r.Values.TryGetValue(col, out var v) && v == args[i]).All(ok => ok));
        }

        public static ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs)
        {
            lock (sync)
            {
                var text = uri.ToString();
                if (!text.StartsWith("content://" + ContactsContract.Authority + "/"))
                    return null;
                IEnumerable<Row> rows = Rows(Load());
                if (text.StartsWith(ContactsContract.Data.ContentUri + "/"))
                    rows = rows.Where(r => r.Values["_id"] == uri.LastPathSegment);
                rows = Select(rows, selection, selectionArgs);
                var columns = projection ?? new[] { "_id", "raw_contact_id", "contact_id", "mimetype", "display_name", "data1", "data2", "data3" };
                return new Cursor(columns, rows.Select(r => columns.Select(c => r.Values.TryGetValue(c, out var v) ? v : null).ToArray()).ToList());
            }
        }

        public static ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
        {
            lock (sync)
            {
                var contacts = Load();
                var results = new List<ContentProviderResult>();
                foreach (var op in operations)
                {
                    var values = new Dictionary<string, string>();
                    foreach (var kv in op.Values) values[kv.Key] = kv.Value?.ToString();
                    foreach (var kv in op.BackReferences) values[kv.Key] = results[kv.Value].Uri?.LastPathSegment;
                    var table = op.Uri.ToString();
                    if (op.Type == ContentProviderOperation.Kind.Insert && table == ContactsContract.RawContacts.ContentUri.ToString())
                    {
                        var c = new Contact { Id = NextId(contacts).ToString() };
                        contacts.Add(c);
                        results.Add(new ContentProviderResult(Android.Net.Uri.Parse(table + "/" + c.Id)));
                    }
                    else if (op.Type == ContentProviderOperation.Kind.Insert)
                    {
                        var c = contacts.FirstOrDefault(x => x.Id == values.GetValueOrDefault("raw_contact_id"))
                            ?? throw new Java.Lang.Exception("no raw contact " + values.GetValueOrDefault("raw_contact_id"));
                        var mime = values.GetValueOrDefault("mimetype");
                        string id;
                        if (mime == ContactsContract.CommonDataKinds.Phone.ContentItemType)
                        {
                            var p = new PhoneEntry { Id = NextId(contacts).ToString(), Number = values.GetValueOrDefault("data1"),
                                Type = int.TryParse(values.GetValueOrDefault("data2"), out var t) ? t : 2 };
                            c.Phones.Add(p);
                            id = p.Id;
                        }
                        else
                        {
                            // Any mimetype other than a phone is taken as a name, with data2 as
                            // the first name and data3 as the last, while Android keeps each kind
                            // as its own data row.
                            c.FirstName = values.GetValueOrDefault("data2") ?? c.FirstName;
                            c.LastName = values.GetValueOrDefault("data3") ?? c.LastName;
                            id = NameRowId(c);
                        }
                        results.Add(new ContentProviderResult(Android.Net.Uri.Parse(table + "/" + id)));
                    }
                    else
                    {
                        // The table in the operation's URI is not consulted, so updates and
                        // deletes match data rows of every contact by the selection alone, unlike
                        // Android, which limits them to that table.
                        var matched = Select(Rows(contacts), op.Selection, op.SelectionArgs).ToList();
                        foreach (var row in matched)
                        {
                            if (op.Type == ContentProviderOperation.Kind.Delete)
                            {
                                // Deleting a name row removes the whole contact with its phones,
                                // where Android would drop only that data row.
                                if (row.Phone != null) row.Contact.Phones.Remove(row.Phone);
                                else contacts.Remove(row.Contact);
                            }
                            else if (row.Phone != null)
                            {
                                if (values.ContainsKey("data1")) row.Phone.Number = values["data1"];
                                if (values.ContainsKey("data2") && int.TryParse(values["data2"], out var t)) row.Phone.Type = t;
                            }
                            else
                            {
                                if (values.ContainsKey("data2")) row.Contact.FirstName = values["data2"] ?? "";
                                if (values.ContainsKey("data3")) row.Contact.LastName = values["data3"] ?? "";
                            }
                        }
                        results.Add(new ContentProviderResult(matched.Count));
                    }
                }
                Save(contacts);
                return results.ToArray();
            }
        }

        /// <summary>The contact picker: lists the device's phone numbers; the choice comes back through OnActivityResult.</summary>
        public static async void Pick(Activity activity, int requestCode)
        {
            List<(string label, string id)> choices;
            lock (sync)
                choices = Load().SelectMany(c => c.Phones.Select(p => (c.DisplayName + " " + p.Number, p.Id))).ToList();
            // The picker here is a system dialog rather than an activity, so the calling activity
            // is neither paused nor stopped while it is open, as it would be on Android.
            var answer = await Droid.Dialog("Choose a contact", null, "Cancel", choices.Select(c => c.label).Concat(new[] { "Cancel" }).ToArray());
            var chosen = choices.FirstOrDefault(c => c.label == answer);
            MainThread.Post(() =>
            {
                if (chosen.id == null) activity.DoActivityResult(requestCode, Result.Canceled, null);
                else activity.DoActivityResult(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.Parse(ContactsContract.Data.ContentUri + "/" + chosen.id)));
            });
        }

        class Cursor : ICursor
        {
            readonly string[] columns;
            readonly List<string[]> rows;
            int position = -1;

            public Cursor(string[] columns, List<string[]> rows) { this.columns = columns; this.rows = rows; }
            public bool MoveToFirst() { position = 0; return rows.Count > 0; }
            public bool MoveToNext() { if (position < rows.Count) position++; return position < rows.Count; }
            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
            public string GetString(int columnIndex) => columnIndex < 0 ? null : rows[position][columnIndex];
            public int GetInt(int columnIndex) => int.TryParse(GetString(columnIndex), out var n) ? n : 0;
            public void Close() { }
            public void Dispose() { }
        }
    }
}
