/*
 * Declares CustomListView, whose constructor and Display method are empty.
 */
namespace ZendeTo
{
    public class CustomListView
    {
        public CustomListView()
        {
        }

        public void Display()
        { }
    }
}
