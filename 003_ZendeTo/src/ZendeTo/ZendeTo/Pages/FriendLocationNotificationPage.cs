/*
 * Shows a map notification for a location a friend has shared and lets the user save it under a
 * name. Save asks for a name: cancelling does nothing, a blank name shows an error, and any other
 * name is stored as "name (formatted phone)" at the received position. The location is added to
 * the local list and the modal page is closed only after the save succeeds. Ignore defers to the
 * base page.
 */
using System;
using Xamarin.Forms.Maps;
using Xamarin.Forms;

namespace ZendeTo
{
    public class FriendLocationNotificationPage : BaseMapNotificationPage
    {
        Position _position;
        String FromPhone = "";
        /// <summary>
        /// The second position (0,0) and the 0 are fixed values passed to the base class; the page
        /// closes by popping the modal.
        /// </summary>
        public FriendLocationNotificationPage(Position pos, string phone) : base(pos, new Position(0, 0), 0, Translation.GetText(Trx.Location_FriendLocReceived), PageTerminationMethod.ModalPop)
        {
            FromPhone = phone;
            _position = pos;
            RedButton.Text = "  " + Translation.GetText(Trx.General_Ignore) + "  ";
            GreenButton.Text = "  " + Translation.GetText(Trx.General_Save) + "  ";
        }

        public override void GreenClicked(object obj) // Save the location
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                string name = await TextInputCancellableView.OpenInputAlertDialog(Translation.GetText(Trx.Location_WhatsNameOfLoc) + "?", null, Trx.General_Save, Trx.General_Cancel);
                // A null result means the dialog was cancelled, and the page stays open.
                if (name != null)
                {
                    if (name == "")
                    {
                        await DisplayErrorAlert(Trx.Error_CantBeBlank);
                    }
                    else
                    {
                        // For example, the name "Home" becomes "Home (" followed by the formatted
                        // phone number and ")".
                        Location _newLocation = new Location(name + " (" + FromPhone.FormatPhone(false) + ")", _position);
                        bool saveOk = await _newLocation.SaveLocationAsync();
                        if (saveOk)
                        {
                            // The location is added to the local list only after the save reports
                            // success.
                            Location.addLocation(_newLocation);
                            await BaseApp.PopModalPage(this);
                        }
                        else
                        {
                            // Not awaited; the page stays open so the user can try again.
                            DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                        }
                    }
                }
            });
        }
        public override void RedClicked(object obj)
        {
            base.RedClicked(obj);
        }
    }
}
