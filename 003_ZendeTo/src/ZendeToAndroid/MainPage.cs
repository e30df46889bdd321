namespace ZendeTo
{
    /// <summary>
    /// The shop's main page: the root group of the store. BaseApp refreshes it once the app's init view brought the store groups.
    /// </summary>
    public class MainPage : BaseCategoryDisplayPage
    {
        public static MainPage SharedInstance;

        public MainPage() : base(StoreGroup.GetGroup(0))
        {
            SharedInstance = this;
        }

        public void refreshItems()
        {
            RefreshItems();
        }
    }
}
