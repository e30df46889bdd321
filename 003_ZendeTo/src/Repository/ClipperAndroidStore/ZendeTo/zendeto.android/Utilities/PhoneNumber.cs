/*
 * Holds a phone string with its country code and a flag for whether it is raw entry text or
 * already sanitized. SanitizePhone and FormatPhone hand the work to string methods of the same
 * names, and entry text is sanitized before it is formatted.
 */
using Plugin.CurrentActivity;

namespace ZendeTo
{
	public class PhoneNumber
	{
        public static string DefaultCountryCode = "1";
		public string CountryCode = "";
		public string Phone = "";
		public PhoneStringType StringType = PhoneStringType.Sanitized;

		public PhoneNumber(string phone, string countryCode = "", PhoneStringType phoneType = PhoneStringType.Sanitized)
		{
			Phone = phone;
			CountryCode = countryCode;
			StringType = phoneType;
		}

		/// <summary>
		/// Gives a length limit per country code: "1" gives 11, "221" gives 12, and any other code
		/// gives 19.
		/// </summary>
		public static int MaxLength(string CountryCode = "")
		{
			switch (CountryCode)
			{
				case "1":
					return 11;

				case "221":
					return 12;

				default:
					return 19;
			}
		}
		

		public void AddChar(string s)
		{
			Phone += s;
		}

		public PhoneNumber SubString(int start, int length=0)
		{
			// A length of 0 means "to the end": "5551234" with start 3 keeps "1234". The copy
			// keeps CountryCode but falls back to the Sanitized default type.
			return new PhoneNumber(Phone.Substring(start, length == 0 ? Phone.Length - start : length), CountryCode);
		}

		public string SanitizePhone(string countryCode="")
		{
			if (StringType == PhoneStringType.Sanitized)
				return Phone;

			// With no code passed in, the instance code is used, then DefaultCountryCode.
			if (countryCode == "")
			{
				if (CountryCode == "")
					countryCode = DefaultCountryCode;
				else
					countryCode = CountryCode;
			}
			
			return Phone.SanitizePhone(countryCode);
		}
		
		public string FormatPhone(bool whileTyping = false)
		{
			if (StringType == PhoneStringType.Entry)
				return SanitizePhone().FormatPhone(whileTyping);
			
			return Phone.FormatPhone(whileTyping);
		}
	}
}
