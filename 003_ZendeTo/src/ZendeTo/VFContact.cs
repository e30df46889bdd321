using System;
using System.Collections.Generic;

namespace ZendeTo
{
    /// <summary>
    /// A contact of the device's phone book, with its phone numbers.
    /// </summary>
    public class VFContact
    {
        public string Id { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public List<ContactPhoneEntry> PhoneNumbers { get; set; } = new List<ContactPhoneEntry>();

        public string FullName
        {
            get
            {
                // Trim drops the joining space when one name is empty; with both names empty the
                // result is an empty string.
                return (FirstName + " " + LastName).Trim();
            }
        }

        public VFContact(string id, string firstName, string lastName, string phone)
        {
            Id = id ?? "";
            FirstName = firstName ?? "";
            LastName = lastName ?? "";
            // Only a non-empty phone becomes an entry, typed Mobile; a null or empty phone leaves
            // PhoneNumbers empty.
            if (!string.IsNullOrEmpty(phone))
                PhoneNumbers.Add(new ContactPhoneEntry(ContactPhoneEntryType.Mobile, phone));
        }

        // A contact as the contact picker returns it: its display name and the chosen phone.
        public VFContact(string name, string phone) : this("", "", "", phone)
        {
            // Split at the first space into at most two parts: "Jo Ann Smith" gives FirstName "Jo"
            // and LastName "Ann Smith". A single word leaves LastName empty, and a null or blank
            // name leaves both names empty.
            var parts = (name ?? "").Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
                FirstName = parts[0];
            if (parts.Length > 1)
                LastName = parts[1];
        }
    }

    /// <summary>
    /// One phone number of a contact; NativeId is the phone book's row, empty for a new number.
    /// </summary>
    public class ContactPhoneEntry
    {
        public ContactPhoneEntryType Type;
        public string PhoneNumber = "";
        public string NativeId = "";
        public bool MarkedForDelete = false;

        public ContactPhoneEntry(ContactPhoneEntryType type)
        {
            Type = type;
        }

        public ContactPhoneEntry(ContactPhoneEntryType type, string phone)
        {
            Type = type;
            PhoneNumber = phone ?? "";
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
