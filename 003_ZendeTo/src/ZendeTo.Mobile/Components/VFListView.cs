using Xamarin.Forms;

namespace ZendeTo.Mobile
{
    /// <summary>
    /// A list whose rows show their own selection: the selected item (a VFListViewItem) is marked IsSelected,
    /// which its cell shows through the bound SelectedColor.
    /// </summary>
    public class VFListView : ListView
    {
        /// <summary>
        /// When false, SelectItemFromSource only marks the item and leaves SelectedItem alone.
        /// </summary>
        private bool BindSelectedItem = true;

        public VFListView() : base()
        {
            ItemSelected += VFListView_ItemSelected;
        }

        public VFListView(ListViewCachingStrategy cachingStrategy, bool bindSelectedItem) : base(cachingStrategy)
        {
            BindSelectedItem = bindSelectedItem;
            ItemSelected += VFListView_ItemSelected;
        }

        /// <summary>The item of ItemsSource that is marked selected.</summary>
        public object SelectedItemFromSource
        {
            get
            {
                if (ItemsSource == null)
                    return null;
                foreach (object item in ItemsSource)
                {
                    if (item is VFListViewItem listItem && listItem.IsSelected)
                        return item;
                }
                return null;
            }
        }

        /// <summary>Marks the item selected; with bindProperty it also becomes the list's SelectedItem.</summary>
        public void SelectItemFromSource(object item, bool bindProperty = true)
        {
            MarkSelected(item);
            // Setting SelectedItem raises ItemSelected, which marks the same item again; the
            // repeat has no further effect.
            if (bindProperty && BindSelectedItem)
                SelectedItem = item;
        }

        void VFListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MarkSelected(e.SelectedItem);
        }

        /// <summary>
        /// Every item is re-marked, so at most one item is selected, matched by reference. A null
        /// or foreign item clears them all.
        /// </summary>
        void MarkSelected(object selected)
        {
            if (ItemsSource == null)
                return;
            foreach (object item in ItemsSource)
            {
                if (item is VFListViewItem listItem)
                    listItem.SetIsSelected(item == selected);
            }
        }
    }
}
