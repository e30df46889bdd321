/*
 * Builds an in-call screen that shows the callee's name, a status label and a row of speaker,
 * hangup and mute buttons, then starts the call through BaseCallManager as the constructor's last
 * step. Status strings published on MessagingCenter under "CallStatus" update the label, and
 * "Ended" closes the page. The speaker and mute flags are toggled on the page, passed to the
 * active call and shown by recoloring their buttons. Hangup ends the call through the manager and
 * closes the page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace ZendeTo
{
    public class InCallPage : CustomContentDetailPage
    {
        public String Phone;

        Label callStatus;
        bool speaker;
        bool mute;
        Button speakerButton;
        Button muteButton;
        BaseActiveCall ActiveCall;

        public InCallPage(String phone, String nameDisplay, PageTerminationMethod terminate, List<NameValueItem> sipHeaders)
        {
            TerminationMethod = terminate;
            // The subscription is made before StartCall so that status messages published once the
            // call starts are handled. It accepts messages from any BaseActiveCall sender, not
            // only this page's call.
            MessagingCenter.Subscribe<BaseActiveCall, String>(this, "CallStatus", handleCallStatus);

            Phone = phone;

            callStatus = new Label { HorizontalOptions = LayoutOptions.Center, Text = Translation.GetText(Trx.Call_Calling) + " ...", TextColor = Color.White };

            speakerButton = new Button
            {
                BackgroundColor = Color.Black,
                TextColor = Color.White,
                Text = "  " + Translation.GetText(Trx.Call_Speaker) + "  ",
                BorderColor = Color.CadetBlue,
                BorderWidth = 3,
                Command = new Command(speakerPressed)
            };

            muteButton = new Button
            {
                Text = "    " + Translation.GetText(Trx.Call_Mute) + "    ",
                TextColor = Color.White,
                BorderColor = Color.Red,
                BorderWidth = 3,
                Command = new Command(mutePressed)
            };



            // Hangup
            Button hangup =
                new Button
                {
                    Text = "  " + Translation.GetText(Trx.Call_Hangup) + "  ",
                    BackgroundColor = Color.Red,
                    TextColor = Color.White,
                    BorderWidth = 3,
                    Command = new Command(hangupPressed)
                };

            // Only on Android are the three buttons given an explicit size from
            // DeviceDependent.FontSize(16); on other platforms they keep their default font size.
            if (DeviceDependent.IsAndroid())
            {
                speakerButton.FontSize = DeviceDependent.FontSize(16);
                muteButton.FontSize = DeviceDependent.FontSize(16);
                hangup.FontSize = DeviceDependent.FontSize(16);
            }

            // A single row of three columns: speaker at column 0, hangup in the middle at column
            // 1, and mute at column 2.
            var grid = new Grid { HorizontalOptions = LayoutOptions.CenterAndExpand, ColumnSpacing = 20, Margin = new Thickness(0, 30, 0, 0) };
            grid.Children.Add(speakerButton, 0, 0);
            grid.Children.Add(hangup, 1, 0);
            grid.Children.Add(muteButton, 2, 0);

            this.Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                        new Label { Text = nameDisplay, TextColor = Color.White, FontSize = 30, HorizontalOptions = LayoutOptions.Center },
                        callStatus,
                        grid
                    }
            };

            // Start call
            ActiveCall = BaseCallManager.StartCall(Phone,sipHeaders);

        }

        /// <summary>
        /// Maps the four known status strings to translated label text. Any other string is ignored
        /// and leaves the label unchanged, and only "Ended" closes the page.
        /// </summary>
        void handleCallStatus(BaseActiveCall app, String msg)
        {

            if (msg == "Ringing")
            {
                callStatus.Text = Translation.GetText(Trx.Call_Ringing) + " ...";
            }
            else if (msg == "Answered")
            {
                callStatus.Text = Translation.GetText(Trx.Call_Answered);
            }
            else if (msg == "Failed")
            {
                callStatus.Text = Translation.GetText(Trx.General_Failed);
            }
            else if (msg == "Ended")
            {
                callStatus.Text = Translation.GetText(Trx.Call_Ended);
                ClosePage();
            }
        }

        /// <summary>
        /// Each press flips the flag, which starts false. The first press turns speakerphone on and
        /// colors the button CadetBlue, and the second turns it off and restores black.
        /// </summary>
        void speakerPressed(object obj)
        {
            speaker = !speaker;
            ActiveCall.SetSpeakerPhone(speaker);
            speakerButton.BackgroundColor = speaker ? Color.CadetBlue : Color.Black;
        }

        /// <summary>
        /// Ends the call through the manager and closes the page at once, without waiting for an
        /// "Ended" status.
        /// </summary>
        void hangupPressed(object obj)
        {
            BaseCallManager.EndCall(ActiveCall);
            ClosePage();
        }

        /// <summary>
        /// Works like speakerPressed, with red marking the muted state. The mute button starts with
        /// no background color set, so it turns black only after the first unmute.
        /// </summary>
        void mutePressed(object obj)
        {
            mute = !mute;
            ActiveCall.MuteCall(mute);
            muteButton.BackgroundColor = mute ? Color.Red : Color.Black;
        }

    }

}
