/*
 * Two plain data holders: an action type with one numeric parameter, and a labelled reference.
 */
namespace ZendeTo
{
    public class PerformAction
    {
        public ActionType ActionType { get; set; }
        public long ActionParam1 { get; set; }
 
    }
    public class CallAction
    {
        public string Label { get; set; } = "";
        public string Reference { get; set; } = "";
    }
}
