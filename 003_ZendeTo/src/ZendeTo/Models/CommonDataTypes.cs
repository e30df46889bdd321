namespace ZendeTo
{
    /// <summary>
    /// This class is to save which where was the last page on the main page. 
    /// </summary>
    public class SourcePage
    {
        /// <summary>
        /// The type of the source.
        /// </summary>
        public SourcePageType SourceType { get; set; }

        /// <summary>
        /// store order id or other information
        /// </summary>
        public long Param1 { get; set; }

        /// <summary>
        /// One shared instance: setting SourceType or Param1 on it changes it for every caller.
        /// </summary>
        public static SourcePage NotDefined = new SourcePage { SourceType = SourcePageType.NotDefined };
    }


}
