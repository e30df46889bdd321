/*
 * Shows a modal form that edits the order list filter taken from `BaseOrderListPage.ListFilter`.
 * The constructor seeds each control from the filter's current values, then adds only the cells
 * that suit the given list type. Cancel closes the page without touching the filter. Filter
 * (`Done`) validates the order number text, copies every control's value back into the filter,
 * sets `Changed`, and closes the page. An invalid number shows an alert and leaves both the filter
 * and the page as they were.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZendeTo
{
    public class OrderListFilterPage : CustomContentDetailPage
    {
        Picker DriverPicker;
        EntryCell PhoneCell;
        EntryCell OrderNumberCell;
        OrderListFilter ListFilter;
        Picker OrderStatusPicker;
        /// <summary>
        /// Both date pickers are limited to the `MinOrderDate`..`MaxOrderDate` range. These field
        /// initializers run before the constructor, which then sets each picker's `Date` from the
        /// filter.
        /// </summary>
        DatePicker MinDatePicker = new DatePicker() { MinimumDate = BaseOrderListPage.MinOrderDate, MaximumDate = BaseOrderListPage.MaxOrderDate };
        DatePicker MaxDatePicker = new DatePicker() { MinimumDate = BaseOrderListPage.MinOrderDate, MaximumDate = BaseOrderListPage.MaxOrderDate };
        OrderTypePicker OrderTypePicker;
        OrderListType ListType;
        public OrderListFilterPage(OrderListType listType)
        {
            ListType = listType;
            ListFilter = BaseOrderListPage.ListFilter;
            TerminationMethod = PageTerminationMethod.ModalPop;
            menuType = MenuType.None;
            // Copying into a new collection means adding `AllFilterDriver` does not change
            // `AccountInfo.Drivers`.
            ObservableCollection<Driver> drivers = new ObservableCollection<Driver>(AccountInfo.Drivers);
            drivers.Add(Driver.AllFilterDriver);
            DriverPicker = new Picker() { HorizontalOptions = LayoutOptions.FillAndExpand, ItemsSource = drivers, SelectedItem = ListFilter.driver };
            PickerCell DriverPickerCell = new PickerCell() { Label = Translation.GetText(Trx.General_Driver), Picker = DriverPicker };
            PhoneCell = new EntryCell() { Label = Translation.GetText(Trx.General_Phone), Text = ListFilter.Phone, Keyboard = Keyboard.Numeric };
            // An order number of 0 or less shows as empty text, and `Done` turns empty text back
            // into 0. So a filter with `OrderNumber` 0 round-trips unchanged.
            OrderNumberCell = new EntryCell() { Label = Translation.GetText(Trx.Order_OrderNumber), Text = ListFilter.OrderNumber > 0 ? ListFilter.OrderNumber.ToString() : "",  Keyboard = Keyboard.Numeric };
            MinDatePicker.Date = ListFilter.MinDate;
            PickerCell MinDateCell = new PickerCell() { Label = Translation.GetText(Trx.General_MinDate), Picker = MinDatePicker };
            MaxDatePicker.Date = ListFilter.MaxDate;
            PickerCell MaxDateCell = new PickerCell() { Label = Translation.GetText(Trx.General_MaxDate), Picker = MaxDatePicker };
            List<OrderStatusString> options = OrderStatusString.GetFilterOptions(listType);
            // `GetObject` picks the option in `options` that matches the stored status, so the
            // picker opens on the current filter value.
            OrderStatusPicker = new Picker() { ItemsSource = options, SelectedItem = OrderStatusString.GetObject(options, ListFilter.Status) };
            PickerCell StatusCell = new PickerCell() { Label = Translation.GetText(Trx.General_Status), Picker = OrderStatusPicker };
            OrderTypePicker = new OrderTypePicker();
            OrderTypePicker.SetSelectedItem(ListFilter.orderType);
            PickerCell TypeCell = new PickerCell() { Label = Translation.GetText(Trx.General_Type), Picker = OrderTypePicker };
            TableSection section = new TableSection(Translation.GetText(Trx.General_Filter));
            // Admin gets all seven cells. Customer gets five, without phone or driver. Driver gets
            // four: status, both dates and order number. Any other list type adds no cells. Hidden
            // controls are still read in `Done`, so they write back the values they were seeded
            // with.
            switch (listType)
            {
                case OrderListType.Admin:
                    section.Add(PhoneCell);
                    section.Add(DriverPickerCell);
                    section.Add(TypeCell);
                    section.Add(StatusCell);
                    section.Add(MinDateCell);
                    section.Add(MaxDateCell);
                    section.Add(OrderNumberCell);
                    break;
                case OrderListType.Customer:
                    section.Add(TypeCell);
                    section.Add(StatusCell);
                    section.Add(MinDateCell);
                    section.Add(MaxDateCell);
                    section.Add(OrderNumberCell);
                    break;
                case OrderListType.Driver:
                    section.Add(StatusCell);
                    section.Add(MinDateCell);
                    section.Add(MaxDateCell);
                    section.Add(OrderNumberCell);
                    break;
            }
            TableView table = new TableView
            {
                Root = new TableRoot
                {
                    section
                },
                HasUnevenRows = true,
                Intent = TableIntent.Form
            };
            // The table background colour is set only on Android.
            if (DeviceDependent.IsAndroid())
            {
                table.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }

            StackLayout layout = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    table,
                    new StackLayout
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
                                Command = new Command(() =>
                                {
                                    ClosePage("");
                                }),
                            },
                            new Button
                            {
                                BackgroundColor = Color.Green,
                                TextColor = Color.White,
                                Text = "   " + Translation.GetText(Trx.General_Filter) + "   ",
                                Command = new Command(Done),
                            }
                        }
                    },
                }
            };
            Content = layout;
        }

        public void Done()
        {
            long newOrderNumber = 0;
            bool NumberOk = true;
            // Empty or whitespace text skips parsing: `NumberOk` stays true and `newOrderNumber`
            // stays 0.
            if (OrderNumberCell.Text.Trim().Length > 0)
            {
                // "42" parses to 42, while "4a" fails and `NumberOk` becomes false. "-5" also
                // parses and is stored, but it shows as empty when the page reopens because of the
                // greater-than-zero check.
                NumberOk = Int64.TryParse(OrderNumberCell.Text.Trim(), out newOrderNumber);
            }
            if (!NumberOk)
            {
                // The alert is not awaited. The filter is left unchanged and the page stays open
                // for correction.
                DisplayErrorAlert(Trx.Order_OrderNumberInvalid).DoNotAwait();
            }
            else
            {
                // Every field is overwritten together, and `Changed` is set even when no value
                // differs from before.
                ListFilter.Changed = true;
                ListFilter.Phone = PhoneCell.Text;
                ListFilter.driver = (Driver)DriverPicker.SelectedItem;
                ListFilter.MinDate = MinDatePicker.Date;
                ListFilter.MaxDate = MaxDatePicker.Date;
                // The pickers hold wrapper objects: the status is taken from
                // `OrderStatusString.Status`, and the order type from
                // `OrderTypePickerItem.orderType`.
                ListFilter.Status = ((OrderStatusString)OrderStatusPicker.SelectedItem).Status;
                ListFilter.orderType = ((OrderTypePickerItem)OrderTypePicker.SelectedItem).orderType;
                ListFilter.OrderNumber = newOrderNumber;
                ClosePage("");
            }
        }
    }
}
