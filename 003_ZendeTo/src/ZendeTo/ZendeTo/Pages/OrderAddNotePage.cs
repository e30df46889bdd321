/*
 * Shows a modal page where the user types a note for an order and saves it. The constructor builds
 * the layout: a header row, a text editor and a Back/Save button row. Back closes the page without
 * saving. Save reads the editor text, blocks the interface while `GOrder.AddNoteAsync` runs with
 * the stored party, then unblocks it. On success it closes the page, and on failure it shows an
 * error alert and leaves the page open. `OnAppearing` and `OnDisappearing` attach and detach the
 * editor's keyboard focus handlers.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    public class OrderAddNotePage : CustomContentDetailPage
    {
        Button BackButton, NextButton;
        GenericOrder GOrder;
        Editor DescEditor;
        /// <summary>
        /// Passed to `AddNoteAsync` together with the note text, so the note is recorded for this
        /// list type.
        /// </summary>
        OrderListType Party;
        public OrderAddNotePage(GenericOrder order, OrderListType party)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;
            GOrder = order;
            Party = party;
            string labelText = Translation.GetText(Trx.General_AddNotes) + ":";
            string labelImg = "icons8text30.png";
            // `FillAndExpand` makes the editor take the spare height in the outer stack, which
            // pushes the button row to the bottom.
            DescEditor = new Editor() { VerticalOptions = LayoutOptions.FillAndExpand };
            BackButton = new Button()
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked)
            };
            NextButton = new Button()
            {
                Text = "  " + Translation.GetText(Trx.General_Save) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked)
            };
            // Back sits in column 0 and Save in column 1. The bottom margin comes from
            // `DeviceDependent.BottomMargin` so the buttons stay clear of the device's bottom
            // edge.
            Grid buttonRow = new Grid { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin) };
            buttonRow.Children.Add(BackButton, 0, 0);
            buttonRow.Children.Add(NextButton, 1, 0);
            StackLayout layout = new StackLayout()
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout()
                    {
                        Margin = new Thickness(10, 5, 10, 5),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Image
                            {
                                Source = labelImg,
                            },
                            new Label
                            {
                                Text = labelText,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(24),
                            },
                        }
                    },
                    DescEditor,
                    buttonRow,
                }

            };
            Content = layout;
        }
        public void BackClicked(object obj)
        {
            ClosePage("");
        }
        public void NextClicked(object obj)
        {
            // The text is read here, before the work is queued, so the note sent is what the
            // editor held when Save was pressed.
            string notes = DescEditor.Text;
            // The async work is queued on the main thread, and `NextClicked` returns at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BaseApp.BlockInterface();
                bool respOk = await GOrder.AddNoteAsync(notes, Party);
                // The interface is unblocked before the result is checked, so it is released on
                // both the success and the failure path.
                await BaseApp.UnblockInterface();
                if(respOk)
                {
                    ClosePage("");
                }
                else
                {
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
        }
        #region Event Handling
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Handlers are added on every appearance and removed in `OnDisappearing`, so repeated
            // appearances do not stack subscriptions. Focus is requested after subscribing, so
            // `OnKeyboardPresent` also runs for this first focus.
            DescEditor.Focused += OnKeyboardPresent;
            DescEditor.Unfocused += OnKeyboardNotPresent;
            DescEditor.Focus();
        }
        protected override void OnDisappearing()
        {
            DescEditor.Focused -= OnKeyboardPresent;
            DescEditor.Unfocused -= OnKeyboardNotPresent;
            base.OnDisappearing();
        }
        #endregion
    }
}
