namespace ZendeTo
{
    /// <summary>
    /// Base of the app's objects that are read from and written to JSON.
    /// </summary>
    public class JsonElement
    {
        public virtual void InitFromJson(JsonObj json)
        {
        }

        public virtual string ToJson()
        {
            return "{}";
        }
    }
}
