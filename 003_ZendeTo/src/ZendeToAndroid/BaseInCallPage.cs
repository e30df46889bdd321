/*
 * Shows an outgoing-call screen with the called name, a status line, and speaker, hang-up and mute
 * buttons, then starts the call through BaseCallManager once the layout is built. Status strings
 * published under "CallStatus" by BaseActiveCall update the label, "Ended" closes the page, and
 * CleanupPage removes the subscription. Speaker and mute are local toggles that are pushed to
 * ActiveCall on each press and mirrored in the button colour.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class BaseInCallPage : CustomContentDetailPage
    {
        public string Phone;
        public Label callStatus;
        /// <summary>
        /// Both flags start false, so the first press of each button turns its feature on.
        /// </summary>
        bool speaker, mute;
        public Button speakerButton, muteButton, hangupButton;
        public StackLayout MainStack;
        public BaseActiveCall ActiveCall;

        public BaseInCallPage(string phone, string nameDisplay, PageTerminationMethod terminate, List<NameValueItem> sipHeaders)
        {
            TerminationMethod = terminate;

            // Subscribing before StartCall lets status messages published once the call begins
            // reach this page. MessagingCenter does not replay messages sent before a
            // subscription.
            MessagingCenter.Subscribe<BaseActiveCall, string>(this, "CallStatus", handleCallStatus);

            Phone = phone;

            callStatus = new Label() { Text = Translation.GetText(Trx.Call_Calling) + " ...", HorizontalOptions = LayoutOptions.Center, TextColor = Color.White };
            speakerButton = new Button
            {
                TextColor = Color.White,
                Text = "  " + Translation.GetText(Trx.Call_Speaker) + "  ",
                BackgroundColor = Color.Black,
                BorderColor = Color.CadetBlue,
                BorderWidth = 3,
                MinimumWidthRequest = 50,
                Command = new Command(speakerPressed)
            };
            muteButton = new Button
            {
                Text = "    " + Translation.GetText(Trx.Call_Mute) + "    ",
                TextColor = Color.White,
                BorderColor = Color.Red,
                BorderWidth = 3,
                MinimumWidthRequest = 50,
                Command = new Command(mutePressed)
            };
            hangupButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.Call_Hangup) + "  ",
                BackgroundColor = Color.Red,
                TextColor = Color.White,
                BorderWidth = 3,
                MinimumWidthRequest = 50,
                Command = new Command(hangupPressed)
            };

            MainStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label()
                    {
                        Text = nameDisplay,
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 30,
                        TextColor = Color.White
                    },
                    callStatus,
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Spacing = 20,
                        Margin = new Thickness(0, 30, 0, 0),
                        Children =
                        {
                            speakerButton,hangupButton,muteButton
                        }
                    }
                }
            };

            Content = MainStack;

            // The call is started last, after the whole UI is in place. The returned call is what
            // the speaker, mute and hang-up handlers act on.
            ActiveCall = BaseCallManager.StartCall(Phone, sipHeaders);
        }

        /// <summary>
        /// Virtual, so derived pages can change how status is handled. Unrecognised strings fall
        /// through the switch and leave the label unchanged. Only "Ended" also closes the page.
        /// </summary>
        public virtual void handleCallStatus(BaseActiveCall call, string msg)
        {
            switch (msg)
            {
                case "Ringing":
                    callStatus.Text = Translation.GetText(Trx.Call_Ringing) + " ...";
                    break;
                case "Answered":
                    callStatus.Text = Translation.GetText(Trx.Call_Answered);
                    break;
                case "Failed":
                    callStatus.Text = Translation.GetText(Trx.General_Failed);
                    break;
                case "Ended":
                    callStatus.Text = Translation.GetText(Trx.Call_Ended);
                    ClosePage();
                    break;
            }
        }

        public override void CleanupPage()
        {
            // Unsubscribing first stops a late status message from updating a page that is being
            // torn down.
            MessagingCenter.Unsubscribe<BaseActiveCall, string>(this, "CallStatus");
            base.CleanupPage();
        }

        void speakerPressed(object obj)
        {
            // Flips the local flag and sends the new state to the call. The button is CadetBlue
            // while on and black while off.
            speaker = !speaker;
            ActiveCall.SetSpeakerPhone(speaker);
            speakerButton.BackgroundColor = (speaker) ? Color.CadetBlue : Color.Black;
        }

        void hangupPressed(object obj)
        {
            // Ends the call through the manager, then closes the page at once without waiting for
            // an "Ended" status.
            BaseCallManager.EndCall(ActiveCall);
            ClosePage();
        }

        void mutePressed(object obj)
        {
            // Mute shows red while on. The button has no background set at first, so it turns
            // black only after the first toggle off.
            mute = !mute;
            ActiveCall.MuteCall(mute);
            muteButton.BackgroundColor = (mute) ? Color.Red : Color.Black;
        }
    }
}
