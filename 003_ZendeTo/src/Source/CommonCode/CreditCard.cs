/*
 * Represents a stored payment card read from and written back to JSON, and builds masked forms of
 * its number for display. A non-empty masked number from the JSON is preferred over masking the
 * raw number locally.
 */
namespace ZendeTo
{
	public class CreditCard : JsonElement
	{
        public string CC_Number;
        public string MaskedNumber;
        public int Id;
        public bool defaultCC;

        public CreditCard()
        {

        }

        public string getMaskedNumber()
        {
            if (MaskedNumber.Length > 0)
                return MaskedNumber;
            // Keeps the first four and last four characters and fills the middle with X: a
            // 16-digit number gets 8 X's. Numbers shorter than 8 or longer than 19 characters make
            // Substring throw.
            return CC_Number.Substring(0, 4) + "XXXXXXXXXXX".Substring(0, CC_Number.Length -8) + CC_Number.Substring(CC_Number.Length - 4);
        }

        public string getShortMaskedNum()
        {
            // Returns the last six characters of the supplied masked form; otherwise "xx" plus the
            // last four digits.
            if (MaskedNumber.Length > 0)
                return MaskedNumber.Substring(MaskedNumber.Length - 6);
            return "xx" + CC_Number.Substring(CC_Number.Length -4);
        }

        override public void InitFromJson(JsonObj json)
		{
			base.InitFromJson(json);
			CC_Number = json.getString("ccnum", "");
            MaskedNumber = json.getString("maskedNum", "");
			Id = json.getInt("id", 0);
            defaultCC = json.getBoolean("default", false);
		 }

		override public string ToJson()
		{
			return "{" +  JsonUtil.JsonStringField("ccnum",CC_Number) + "," +
                JsonUtil.JsonStringField("maskedNum", MaskedNumber) + "," +
                JsonUtil.JsonIntField("id", Id) + "," + JsonUtil.JsonBoolField("default",defaultCC) + "}";

		}
	}
}
