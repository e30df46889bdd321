/*
 * Builds a page that shows a category's children as titled, horizontally scrolling rows of remote
 * images, with one row per child and one tile per grandchild. The constructor stores the root,
 * draws the rows, and subscribes to "StoreItemsUpdated" so that each update rebuilds the content
 * on the main thread. It then asks StoreGroup to update the root's items, and CleanupPage removes
 * the subscription. Scrolling a row starts downloads for tiles up to the visible edge, and tapping
 * a tile opens an item page or another instance of this page one level down.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class BaseCategoryDisplayPage : CustomContentDetailPage
    {
        public CategoryDisplayPageItem RootItem;
        public BaseCategoryDisplayPage(CategoryDisplayPageItem root)
        {
            // Only a root with Id 0 keeps the default menu. Nested pages opened from
            // HandleImageTap get a back button.
            if (root.Id != 0)
            {
                menuType = MenuType.Back;
            }

            Console.WriteLine("Base Item = " + root.name);

            RootItem = root;

            BackgroundColor = Color.Black;
            Content = new StackLayout() { Children = { new Label() { Text = "Hello ContentPage" } } };
            RefreshItems();

            // The subscription is made before UpdateStoreItems is called, so an update message
            // published after that point reaches this page. The handler is marshalled to the main
            // thread because it rebuilds the visual tree.
            MessagingCenter.Subscribe<BaseApp>(this, "StoreItemsUpdated", (BaseApp obj) => {
                    Device.BeginInvokeOnMainThread(RefreshItems);
                });

            StoreGroup.UpdateStoreItems(root);
        }

        public override void CleanupPage()
        {
            base.CleanupPage();
            MessagingCenter.Unsubscribe<BaseApp>(this, "StoreItemsUpdated");
        }

        /// <summary>
        /// Replaces the entire content on each call. The old rows and their tiles are dropped
        /// rather than updated in place.
        /// </summary>
        public void RefreshItems()
        {
            var layout = new StackLayout();

            var StackMain = new StackLayout()
            {
                Children =
                    {
                        GetNavStack(),
                        new ScrollView()
                        {
                            Content = layout
                        }
                    }
            };

            Content = StackMain;

            foreach (var tag in RootItem.Items)
            {
                AddRowView(layout, tag.name, tag.Items);
            }
        }

        public void AddRowView(StackLayout list, string groupName, System.Collections.Generic.List<CategoryDisplayPageItem> itemList)
        {
            var tagStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };

            list.Children.Add(new Label
            {
                Text = groupName,
                TextColor = Color.White,
                Margin = new Thickness(10, 15, 10, 0),
            });


            var rowScroll = new ScrollView()
            {
                Margin = new Thickness() { Left = 10, Right = 10 },
                Orientation = ScrollOrientation.Horizontal,
                Content = tagStack
            };

            rowScroll.Scrolled += RowScrolled;

            list.Children.Add(rowScroll);

            // r counts tiles in this row. The first seven (r from 0 to 6) pass false as the second
            // RemoteImageWithLoading argument, and every later tile passes true.
            int r = 0;
            foreach (var item in itemList)
            {
                var tgrf = new TapGestureRecognizer();
                tgrf.Tapped += (object s, EventArgs e) => { HandleImageTap(item); };


                string url = BaseApp.BackendUrl + "imageFromDB.php?id=" + item.image + "&maxHeight=250&maxWidth=500";
                Console.WriteLine(url);
                var img = new RemoteImageWithLoading(url, r > 6, item.Id, "Item");

                var stackImg = new StackLayout()
                {
                    Children =
                        {
                            img,
                            new Label()
                            {
                                Text = item.name,
                                TextColor = Color.White,
                                FontSize = 12
                            }
                        },
                    GestureRecognizers = { tgrf }
                };

                tagStack.Children.Add(stackImg);
                r++;
            }
        }

        /// <summary>
        /// childWidth is the left edge of each tile, the sum of the earlier tile widths. A tile is
        /// handled when that edge lies left of the viewport's right edge. For example, in a
        /// 300-wide row scrolled to 200 with 100-wide tiles, the tiles starting at 0 through 400
        /// are under 500 and get StartImageDownload, including tiles already scrolled past. The
        /// tile at 500 does not.
        /// </summary>
        void RowScrolled(object sender, ScrolledEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            var offSet = e.ScrollX;
            var width = scrollView.Width;
            var stackLayout = (StackLayout)scrollView.Content;
            double childWidth = 0;
            foreach (var child in stackLayout.Children)
            {
                if (childWidth < offSet+width)
                {
                    var childStack = (StackLayout)child;
                    foreach (var item in childStack.Children)
                    {
                        if (item is RemoteImageWithLoading image)
                        {
                            image.StartImageDownload();
                        }
                    }
                }
                childWidth += child.Width;
            }
        }

        public void HandleImageTap(CategoryDisplayPageItem item)
        {
            Console.WriteLine("Item Tapped: ");
            Console.WriteLine(item.name);
            // Type 1 opens a RemoteItemPage and refreshes the cart badge. Any other type opens a
            // nested page rooted at the item, and that item's own Items become the rows.
            if(item.Type == 1)
            {
                BaseApp.ShowModalPage(new RemoteItemPage(item), true).DoNotAwait();
                BaseApp.SetCartBadge();
            }
            else
            {
                BaseApp.ShowModalPage(new BaseCategoryDisplayPage(item), true).DoNotAwait();
            }
        }
    }
}
