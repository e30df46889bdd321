/*
 * Shared in-memory state and UI for the store app. StoreGroup keeps a catalogue tree of groups and
 * items, rooted at group 0 and filled from server JSON. ShoppingCart keeps a static cart list.
 * OrderedModalPages keeps its own list of pushed modal pages beside the navigation modal stack, so
 * pages can be closed in any order while the real stack is popped only from the top. SettingsPage
 * saves the chosen language through an API call. It applies the language locally only after the
 * response arrives through MessagingCenter.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using System.Diagnostics;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;
using Syncfusion.SfBusyIndicator.XForms;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace ZendeTo
{
    public class PinLocation
    {
        public string Name;
        public Position position;
        /// <summary>
        /// Static and shared by every caller. Entries stay until some code removes them.
        /// </summary>
        public static ObservableCollection<PinLocation> PinLocations = new ObservableCollection<PinLocation>();

        public PinLocation(Position pos,string nam)
        {
            position = pos;
            Name = nam;
        }
    }

    public static class ShoppingCart
    {
        public static List<CartItem> cartList = new List<CartItem>();

        /// <summary>
        /// Entries are matched by StoreItem.Id, so adding item 7 with qty 2 and then with qty 3
        /// leaves one entry with quantity 5. The quantity is not range-checked, so a negative qty
        /// lowers an existing entry.
        /// </summary>
        public static void addItem(StoreItem itm, int qty)
        {
            foreach (CartItem i in cartList)
            {
                if (itm.Id == i.item.Id)
                {
                    i.quantity += qty;
                    return;
                }
            }

            cartList.Add(new CartItem(itm, qty));
        }

        /// <summary>
        /// Sums quantities rather than entries: two entries with quantities 5 and 1 give 6.
        /// </summary>
        public static int TotalItemCount()
        {
            int n = 0;
            foreach (CartItem i in cartList)
            {
                n += i.quantity;
            }
            return n;
        }
    }

    public class CartItem
    {
        public StoreItem item;
        public int quantity;

        public CartItem(StoreItem itm, int qty)
        {
            item = itm;
            quantity = qty;
        }
    }

    public class StoreGroup
    {
        public static List<CategoryDisplayPageItem> Groups = new List<CategoryDisplayPageItem>();
        public static List<CategoryDisplayPageItem> UngroupedItems = new List<CategoryDisplayPageItem>();
        
        /// <summary>
        /// Both lists hold JsonObj entries. Groups are processed before items, so an item can name
        /// a group sent in the same call. A group's parent must already be in Groups, so in
        /// NewGroups a parent has to come before its children. Any exception is logged and
        /// swallowed. In that case the StoreItemsUpdated message is not sent, and whatever was
        /// added before the failure remains.
        /// </summary>
        public static void AddItems(System.Collections.ArrayList NewGroups, System.Collections.ArrayList Items)
        {
            try
            {
                System.Console.WriteLine("Updating Groups & Items");
                // Creates the root group with id 0 on the first call. GetItem and GetGroup(0)
                // depend on it, and currentGroup starts from Groups[0].
                if (Groups.Count == 0) Groups.Add(new CategoryDisplayPageItem("Root", 0, "", 0, (int)Item_Type.group));
                CategoryDisplayPageItem currentGroup;

                foreach (JsonObj jo in NewGroups)
                {
                    int id = jo.getInt("id", 0);
                    // A group id already known is only logged, so sending the same group again
                    // changes nothing.
                    CategoryDisplayPageItem g = GetGroup(id);
                    if (g == null)
                    {
                        string nam = jo.getString("name", "");
                        int parent = jo.getInt("parent", 0);
                        g = new CategoryDisplayPageItem(nam, 0, "", id, (int)Item_Type.group);
                        CategoryDisplayPageItem pg = GetGroup(parent);
                        pg.Items.Add(g);
                        Groups.Add(g);
                    }
                    else
                    {
                        System.Console.WriteLine("Group already exists: " + id);
                    }
                }
                System.Console.WriteLine("Updated Groups");
                // currentGroup caches the last group looked up. Consecutive items with the same
                // group id skip the linear search in GetGroup.
                currentGroup = Groups[0];
                foreach (JsonObj jo in Items)
                {
                    int id = jo.getInt("id", 0);
                    System.Console.WriteLine("Item " + id);
                    int group = jo.getInt("group", 0);
                    if (group != currentGroup.Id) currentGroup = GetGroup(group);
                    string catnam = jo.getString("name", "");
                    double price = jo.getDouble("price", 0);
                    int type = jo.getInt("type", (int)Item_Type.item);
                    
                    List<int> images = jo.getIntArray("images");
                    
                    System.Console.WriteLine("Got Images");
                    // A null group makes GetItem search UngroupedItems first and then the whole
                    // tree from the root.
                    StoreItem i = GetItem(id, null);
                    System.Console.WriteLine("Got Item");
                    if (i == null)
                    {
                        StoreItem newitem = new StoreItem(catnam, jo.getInt("mainImage", 0), "", id, price, images, type);
                        System.Console.WriteLine("Created Item");
                        currentGroup.Items.Add(newitem);
                        System.Console.WriteLine("Added Item to group");
                        // An item whose type is group is also registered in Groups, so later items
                        // and GetGroup lookups can use it as a parent.
                        if (type == (int)Item_Type.group)
                        {
                            Groups.Add(newitem);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Updating existing Item " + id + ", Price=" + price); 
                        // Updates the existing object in place, keeping its id, so every list that
                        // already holds it sees the new values.
                        i.UpdateItem(catnam, jo.getInt("mainImage", 0), "", price, images, type);
                        // Only adds the item to its current group. Any other group list that
                        // already holds it keeps it.
                        if (!currentGroup.Items.Contains(i))
                        {
                            //We just moved this item to a different group
                            currentGroup.Items.Add(i);
                        }
                        // Once the item has been placed in a group, it is no longer kept in
                        // UngroupedItems.
                        UngroupedItems.Remove(i);
                        if (type == (int)Item_Type.group && !Groups.Contains(i))
                        {
                            Groups.Add(i);
                        }
                    }
                }
                System.Console.WriteLine("Updated Items");
                // Sent on Application.Current once both loops have finished, for any subscriber
                // that refreshes its display.
                Xamarin.Forms.MessagingCenter.Send(Application.Current, "StoreItemsUpdated");

            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in StoreItem.AddItems: " + e.Message);
            }
        }

        /// <summary>
        /// Requests the group's sub-items by id through the GetSubItems API call, but only while
        /// the group's ItemsRetrieved flag is false.
        /// </summary>
        public static void UpdateStoreItems(CategoryDisplayPageItem group)
        {
            if (!group.ItemsRetrieved)
            {
                APICall.Call("GetSubItems","&id=" + group.Id, true, null);
            }
        }

        /// <summary>
        /// Linear search returning the first group with the id, or null when none matches.
        /// </summary>
        public static CategoryDisplayPageItem GetGroup(int id)
        {
            foreach (CategoryDisplayPageItem g in Groups)
            {
                if (g.Id == id) return g;
            }
            return null;
        }

        /// <summary>
        /// Checks UngroupedItems first, then the given group's direct children, and then, depth
        /// first, each child whose Type is group. If a direct child has the id but is not a
        /// StoreItem, it returns null at once without searching deeper.
        /// </summary>
        public static StoreItem GetItem(int id, CategoryDisplayPageItem group)
        {
            foreach (CategoryDisplayPageItem g in UngroupedItems)
            {
                if (g.Id == id)
                {
                    return (StoreItem)g;
                }
            }
            // A null group means a search from the root, group 0.
            if (group == null) group = GetGroup(0);

            foreach (CategoryDisplayPageItem g in group.Items)
            {
                if (g.Id == id)
                {
                    StoreItem si = g as StoreItem;
                    if (si == null)
                    {
                        Console.WriteLine(("Error: Trying to cast item as StoreItem: " + id));
                        return null;
                    }
                    return si;
                }
            }
            foreach (CategoryDisplayPageItem g in group.Items)
            {
                if (g.Type == (int)Item_Type.group)
                {
                    StoreItem si = GetItem(id, g);
                    if (si != null) return si;
                }
            }

            return null;
        }
    }

    public class StoreItem : CategoryDisplayPageItem
    {
        public double price;
        public List<int> images;

        public StoreItem(int id) : base("", 0, "", id, (int)Item_Type.item)
        {
        }

        public StoreItem(string nam, int img, string desc, int id, double p, List<int> ims, int typ) : base(nam, img, desc, id, typ)
        {
            price = p;
            images = ims;
        }

        /// <summary>
        /// Overwrites every displayed field and the type. Id stays unchanged, because lookups in
        /// StoreGroup match on it.
        /// </summary>
        public void UpdateItem(string nam, int img, string desc, double p, List<int> ims, int typ)
        {
            name = nam;
            image = img;
            description = desc;
            price = p;
            images = ims;
            Type = typ;
        }
    }

    public static class OrderedModalPages
    {
        /// <summary>
        /// Records for pushed modal pages in push order. The last entry is meant to match the top
        /// of the modal stack.
        /// </summary>
        static List<OrderedModalPage> All = new List<OrderedModalPage>();

        /// <summary>
        /// Logs the current modal stack from top to bottom. It records the page before awaiting the
        /// push, so a PopPage call arriving during the push can find the record.
        /// </summary>
        public async static Task PushPage(Page page, bool animated = true)
        {
            //Show Modal Stack
            var modalStk = BaseApp.MasterDetailPage.Detail.Navigation.ModalStack;
            for (int i = modalStk.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Modal Stack Content " + i + ": " + (modalStk[i]));
            }
            var modalPage = new OrderedModalPage(page);
            Logger.Log(LogLevel.Info, "Pushing Page (" + page.GetType().Name + ")");
            All.Add(modalPage);
            await BaseApp.MasterDetailPage.Detail.Navigation.PushModalAsync(page, animated);


        }

        /// <summary>
        /// Marks the page's record as popped. Only when that record is last in All does it remove,
        /// from the end, each consecutive popped record, popping one navigation modal page per
        /// record while the modal stack is not empty.
        /// </summary>
        public async static Task PopPageOld(Page page, bool animated = true)
        {
            //Show Modal Stack
            var modalStk = BaseApp.MasterDetailPage.Detail.Navigation.ModalStack;
            for (int i = modalStk.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Modal Stack Content " + i + ": " + (modalStk[i]));
            }

            for (int i = All.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Checking Page " + i + " (" + All[i].modalPage.GetType().Name + "," + page.GetType().Name + ")");
                if (All[i].modalPage == page)
                {
                    Logger.Log(LogLevel.Info, "Found Page" );
                    All[i].popped = true;
                    Logger.Log(LogLevel.Info, "Marked as Popped");
                    if (i == All.Count - 1)
                    {
                        Logger.Log(LogLevel.Info, "It is the last page on stack");
                        for (int n = i; n >= 0 && (All[n].popped); n--)
                        {
                            All.RemoveAt(n);
                            Logger.Log(LogLevel.Info, "Popping page " + n);
                            if (BaseApp.MasterDetailPage.Detail.Navigation.ModalStack.Count > 0)
                                await BaseApp.MasterDetailPage.Detail.Navigation.PopModalAsync(animated);
                            Logger.Log(LogLevel.Info, "Popped page " + n);
                        }
                    }
                    return;
                }
            }
            Logger.Log(LogLevel.Error, "Attempting to pop non existant Modal page: " + page);
        }

        /// <summary>
        /// Lets pages close out of order. The requested page is marked popped, and the navigation
        /// stack is then popped from the top only while the top page's record is marked. With A, B,
        /// C on the stack, PopPage(B) removes nothing because C is unmarked. A later PopPage(C)
        /// pops C and then B, and stops at A.
        /// </summary>
        public async static Task PopPage(Page page, bool animated = true)
        {
            Logger.Log(LogLevel.Info, "Modal Stack Want to remove " + page);
            var modalStk = BaseApp.MasterDetailPage.Detail.Navigation.ModalStack;
            for (int i = modalStk.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Modal Stack Content " + i + ": " + (modalStk[i]));
            }

            for (int i = All.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Our Modal Stack Content " + i + ": " + (All[i].modalPage));
            }


            //See if we have this modal page.
            OrderedModalPage oPage = GetOrderModalPage(page);
            // An untracked page is only logged. The top-down sweep below still runs and may pop
            // pages marked by earlier calls.
            if (oPage == null)
            {
                Logger.Log(LogLevel.Error, "Attempting to pop non existant Modal page: " + page);
            }
            else
            {
                oPage.popped = true;
            }

            for (int i = modalStk.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Checking Page " + i + " (" + modalStk[i].GetType().Name + ")");
                //See if we have a free pass on this modal page.
                oPage = GetOrderModalPage(modalStk[i]);
                if (!oPage.popped) //we don't have a free pass, so forget about anything below this page
                {
                    Logger.Log(LogLevel.Debug, "Page Not Popped. Ending.");
                    return;  //we didn't find anything
                }
                Logger.Log(LogLevel.Debug, "Popping Page.");
                await BaseApp.MasterDetailPage.Detail.Navigation.PopModalAsync(animated);
                All.Remove(oPage);
            }
        }

        /// <summary>
        /// Matches by reference, returning the first record for the page, or null.
        /// </summary>
        public static OrderedModalPage GetOrderModalPage(Page page)
        {
            foreach (OrderedModalPage o in All)
            {
                if (o.modalPage == page) return o;
            }
            return null;
        }

        /// <summary>
        /// Pops every modal page without animation, calling CleanupPage first on each
        /// CustomContentDetailPage. It then clears All, including records for pages that PushPage
        /// did not push.
        /// </summary>
        public async static Task PopAllPages()
        {
            //Show Modal Stack
            var modalStk = BaseApp.MasterDetailPage.Detail.Navigation.ModalStack;
            for (int i = modalStk.Count - 1; i >= 0; i--)
            {
                Logger.Log(LogLevel.Info, "Modal Stack Content " + i + ": " + (modalStk[i]));
                if (modalStk[i] is CustomContentDetailPage p)
                {
                    p.CleanupPage();
                }

                await BaseApp.MasterDetailPage.Detail.Navigation.PopModalAsync(false);
            }
            All.Clear();

        }

        /// <summary>
        /// Pops up to nPages pages from the top without animation, removing one record from the end
        /// of All for each page while records remain. The lower bound is clamped at 0: with 5 modal
        /// pages and nPages 2, indexes 4 and 3 are popped, and with nPages 9 all 5 are popped.
        /// </summary>
        public async static Task PopPages(int nPages)
        {
            //Show Modal Stack
            var modalStk = BaseApp.MasterDetailPage.Detail.Navigation.ModalStack;
            int ng = (modalStk.Count - nPages) < 0 ? 0 : modalStk.Count - nPages;
            int modalcnt = All.Count - 1;
            for (int i = modalStk.Count - 1; i >= ng; i--)
            {
                //Take them off our Modal list
                if (modalcnt >= 0)
                {
                    All.RemoveAt(modalcnt);
                    modalcnt--;
                }
                Logger.Log(LogLevel.Info, "Modal Stack Content " + i + ": " + (modalStk[i]));
                if (modalStk[i] is CustomContentDetailPage p)
                {
                    p.CleanupPage();
                }

                await BaseApp.MasterDetailPage.Detail.Navigation.PopModalAsync(false);
            }
        }
    }

    public class OrderedModalPage
    {
        public Page modalPage;
        public bool popped;

        public OrderedModalPage(Page page)
        {
            modalPage = page;
        }
    }

    public class SettingsPage : CustomContentDetailPage
    {
        Picker LanguagePicker;

        /// <summary>
        /// Offers two languages, shows the app version as Version/Build from the IAppVersion
        /// dependency service, and adds Cancel and Save buttons. Cancel closes the page without
        /// saving.
        /// </summary>
        public SettingsPage()
        {
            List<Language> list = new List<Language>();
            list.Add(Language.English);
            list.Add(Language.Francais);

            LanguagePicker = new Picker { ItemsSource = list, SelectedItem = Translation.SelectedLanguage };
            PickerCell LanguageCell = new PickerCell { Label = Translation.GetText(Trx.General_Language), Picker = LanguagePicker };


            TableView table = new TableView
            {
                Root = new TableRoot()
                {
                        new TableSection(Translation.GetText(Trx.General_General))
                    {
                        LanguageCell,
                        new TextSettingCell() { Label="Version", Value = DependencyService.Get<IAppVersion>().Version + "/" + DependencyService.Get<IAppVersion>().Build },
                    }
                },
                Intent = TableIntent.Settings,
                HasUnevenRows = true
            };

            if (DeviceDependent.IsAndroid())
            {
                table.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }

            StackLayout layout = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    table,
                }
            };

            layout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Button
                    {
                        BackgroundColor = Color.Red,
                        TextColor = Color.White,
                        Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ",
                        Command = new Command
                        (
                            () =>
                            {
                                ClosePage("MainPage");
                            }
                        )
                    },
                    new Button
                    {
                        BackgroundColor = Color.Green,
                        TextColor = Color.White,
                        Text = "   " + Translation.GetText(Trx.General_Save) + "   ",
                        Command = new Command(Save)
                    },
                }
            });



            Content = layout;

            // The response to the Save call arrives as the APIResponseSetUserSetting message
            // handled by SaveResponse.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSetUserSetting", SaveResponse);
        }

        /// <summary>
        /// Runs on the main thread because it reads the picker and shows alerts. UnblockInterface
        /// is awaited first, so the interface is released whatever the result.
        /// </summary>
        private void SaveResponse(APICall arg1, JsonObj json)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.UnblockInterface();
                // Only msg_no 200 counts as success, and a missing msg_no reads as 0.
                // Translation.SelectedLanguage changes only after the server accepts, so a failed
                // save leaves the current language as it is.
                if (json.getInt("msg_no", 0) == 200)
                {
                    Translation.SelectedLanguage = (Language)LanguagePicker.SelectedItem;
                    await DisplaySuccessAlert(Trx.Settings_SettingsSaved);
                    ClosePage("MainPage");
                }
                else
                {
                    await DisplayErrorAlert(Trx.Settings_SaveFailed);
                }
            });
        }

        void Save(object obj)
        {
            Language lan = (Language)LanguagePicker.SelectedItem;
            // Sends the enum's integer value as the language setting, without awaiting the call.
            // The result comes back later through SaveResponse.
            BaseApp.ApiCall("SetUserSetting", "&setting=language&value=" + (int)lan, true, true, this).DoNotAwait();
        }
    }
}
