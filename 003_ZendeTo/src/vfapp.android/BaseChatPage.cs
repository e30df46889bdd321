/*
 * A chat screen that shows text and audio messages in a list and lets the user type a message or
 * hold a button to record one, posting each new message through its own PostMessage call. The
 * constructor builds four cell templates for a template selector, wires list resizing to
 * auto-scroll and registers the page as the audio service's delegate. ShowContent must run
 * afterwards to assemble the navigation bar, list and input row into Content. The playback fields
 * are shared by the play-button handler, the start, stop and pause helpers, and the audio service
 * callbacks. Subclasses supply the post reference string and receive the id each successful post
 * returns.
 */
using PortSip;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.OS;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Plugin.Media;

using Plugin.CurrentActivity;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using System.Collections.ObjectModel;



namespace ZendeTo
{
    /// <summary>
    /// Implements IAudioServiceDelegate so the audio service can report the end, failure or
    /// readiness of playback back to this page.
    /// </summary>
    public class BaseChatPage : CustomContentDetailPage, IAudioServiceDelegate
    {
        /// <summary>
        /// Created in the constructor. ScrollToEnd still null-checks it before scrolling.
        /// </summary>
        public ListView ChatList;
        /// <summary>
        /// Holds the caller's collection itself and serves as the list's ItemsSource, so every Add
        /// here or by the caller shows up as a new row.
        /// </summary>
        public ObservableCollection<ChatMessage> Messages;

        /// <summary>
        /// Each of the four templates is handed to PersonDataTemplateSelector, which picks one per
        /// message.
        /// </summary>
        DataTemplate incomingMessageTemplate;
        DataTemplate outgoingMessageTemplate;
        DataTemplate incomingAudioTemplate;
        DataTemplate outgoingAudioTemplate;

        Entry NewMessageEntry;

        /// <summary>
        /// Last keyboard height reported by Handle_KeyboardShowing. It starts at 0, meaning no
        /// keyboard has been seen yet.
        /// </summary>
        double KeyboardSize;
        /// <summary>
        /// Height of Content captured in OnAppearing. It is the baseline the keyboard height is
        /// subtracted from.
        /// </summary>
        double ContentHeight;
        /// <summary>
        /// When true, incoming cells show SenderPhoneTime instead of sTime, and every post appends
        /// "&amp;admin=1" to the reference.
        /// </summary>
        public bool AdminChat;


        public BaseChatPage(ObservableCollection<ChatMessage> messages, bool admin = false) 
        {
            AdminChat = admin;
            TerminationMethod = PageTerminationMethod.ModalPop;
            menuType = MenuType.Back;
            Messages = messages;

            // Read once and used for the 10% side margin of every bubble. For example, a width of
            // 400 gives a 40-unit margin.
            var width = DeviceDependent.deviceWidth();



            // Outgoing text cell: a cyan bubble bound to the message's data, with a left-aligned
            // sent time underneath.
            outgoingMessageTemplate = new DataTemplate(() =>
            {
                // Message text
                var messageText = new Label();
                messageText.SetBinding(Label.TextProperty, "data");

                // Time
                var sentTime = new Label
                {
                    FontSize = DeviceDependent.FontSize(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.FromRgb(240, 240, 240)
                };
                sentTime.SetBinding(Label.TextProperty, "sTime");

                var content = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children =
                    {
                        new Frame
                        {
                            // A right margin of a tenth of the width keeps outgoing bubbles away
                            // from the right edge. Incoming cells use the same gap on the left
                            // instead.
                            Margin = new Thickness(0, 0, width *0.1  ,0) ,
                            Padding = new Thickness(5),
                            Content = messageText,
                            BackgroundColor = Color.Cyan ,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        sentTime
                    }

                };

                return new ViewCell { View = content };
            });

            incomingMessageTemplate = new DataTemplate(() =>
            {
                // Message text
                var messageText = new Label();
                messageText.SetBinding(Label.TextProperty, "data");

                // Time
                var sentTimeLabel = new Label
                {
                    FontSize = DeviceDependent.FontSize(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.FromRgb(240, 240, 240)
                };

                // The lambda reads AdminChat each time a cell is built, not when the template is
                // created. AdminChat is already set at the top of the constructor.
                if (AdminChat)
                {
                    sentTimeLabel.SetBinding(Label.TextProperty, "SenderPhoneTime");
                }
                else {
                    sentTimeLabel.SetBinding(Label.TextProperty, "sTime");
                }

                var content = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children =
                    {
                        new Frame
                        {
                            Margin = new Thickness(width *0.1 ,0,0,0) ,
                            Padding = new Thickness(5),
                             BackgroundColor = Color.LightGreen ,
                            Content = messageText,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        sentTimeLabel
                    }

                };

                return new ViewCell { View = content };
            });

            // Outgoing audio cell: a label, a play button and a slider inside a cyan bubble. Every
            // cell created gets its own Clicked subscription to PlayButtonClicked.
            outgoingAudioTemplate = new DataTemplate(() =>
            {
                // Audio Label
                var audioLabel = new Label { Text = "Audio" };
                audioLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                audioLabel.VerticalTextAlignment = TextAlignment.Center;

                var playButton = new Button
                {
                    Image = "playfilled.png"
                };
                if (DeviceDependent.IsAndroid())
                {
                    playButton.BackgroundColor = Color.Transparent;
                    playButton.Padding = new Thickness(0);
                }


                    
                // PlayButtonClicked casts CommandParameter back to ChatMessage, so thisMsg must
                // resolve to the message object itself.
                playButton.SetBinding(Button.CommandParameterProperty, "thisMsg");
                playButton.Clicked += PlayButtonClicked;

                var audioSlider = new Slider
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // Time
                var sentTime = new Label
                {
                    FontSize = DeviceDependent.FontSize(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.FromRgb(240, 240, 240)
                };
                sentTime.SetBinding(Label.TextProperty, "sTime");

                var content = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children =
                    {
                        new Frame
                        {
                            Margin = new Thickness(0, 0, width *0.1  ,0) ,
                            Padding = new Thickness(5),
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    audioLabel,
                                    playButton,
                                    audioSlider
                                }
                            },
                            BackgroundColor = Color.Cyan ,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        sentTime
                    }

                };

                return new ViewCell { View = content };
            });

            // Incoming audio cell, laid out like the outgoing one but with a green bubble, a
            // left-side gap and a right-aligned time.
            incomingAudioTemplate = new DataTemplate(() =>
            {
                // Audio Label
                var audioLabel = new Label { Text = "Audio" };
                audioLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                audioLabel.VerticalTextAlignment = TextAlignment.Center;

                var playButton = new Button
                {
                    Image = "playfilled.png"
                };
                playButton.SetBinding(Button.CommandParameterProperty, "thisMsg");
                playButton.Clicked += PlayButtonClicked;

                // Hack for Android background transparency bug
                if (DeviceDependent.IsAndroid())
                {
                    playButton.BackgroundColor = Color.Transparent;
                    playButton.Padding = new Thickness(0);
                }



                var audioSlider = new Slider
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand

                };

                // Time
                var sentTime = new Label
                {
                    FontSize = DeviceDependent.FontSize(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.FromRgb(240, 240, 240)
                };
                sentTime.SetBinding(Label.TextProperty, "sTime");

                var content = new StackLayout
                {
                    Margin = new Thickness(5),
                    Children =
                    {
                        new Frame
                        {
                            Margin = new Thickness(width*0.1  ,0,0,0) ,
                            Padding = new Thickness(5),
                            BackgroundColor = Color.LightGreen ,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    audioLabel,
                                    playButton,
                                    audioSlider
                                }
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        },
                        sentTime
                    }

                };

                return new ViewCell { View = content };
            });

            // Message List
            ChatList = new ListView
            {
                ItemsSource = Messages,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Black,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new PersonDataTemplateSelector
                {
                    IncomingMessageTemplate = incomingMessageTemplate,
                    OutgoingMessageTemplate = outgoingMessageTemplate,
                    IncomingAudioTemplate = incomingAudioTemplate,
                    OutgoingAudioTemplate = outgoingAudioTemplate
                }
            };

            // Scrolling after every size change keeps the newest message in view when the list
            // shrinks or grows, for example when the keyboard opens.
            ChatList.SizeChanged += ChatListSizeChange;


            // Message Entry
            NewMessageEntry = new Entry
            {
                BackgroundColor = Color.FromRgb(240, 240, 240),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Chat
            };

            // Registering the page lets PlayingFinished and PlayingFailed reset the play button
            // once playback ends without a user tap.
            DependencyService.Get<IAudioService>().SetDelegate(this);
        }

        
        /// <summary>
        /// Builds the input row and sets Content. OnAppearing reads Content.Bounds, so Content has
        /// to be set before the page appears.
        /// </summary>
        public void ShowContent()
        {

            // Get Send Button
            Image imageButton = new Image { Source = "iconsend50.png" };
            // No CommandParameter is set, so SendMessage receives null as obj.
            imageButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((obj) => { SendMessage(obj); })
            });

            Button microButton = new Button
            {
                Image = "microphone50.png",
                BackgroundColor = Color.LightGray,
                CornerRadius = 15
            };


            // Android hack
            if (ZendeTo.DeviceDependent.IsAndroid())
            {
                microButton.BackgroundColor = Color.Transparent;
                microButton.Padding = new Thickness(0);
            }


            // Push-to-talk: pressing starts recording, and releasing stops it and sends the clip
            // if it has any length.
            microButton.Pressed += MicroBtn_Pressed;
            microButton.Released += MicroBtn_Released;


            // Sentence Layout
            var sentenceLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // The bottom margin adds the device's bottom margin to the usual 5 so the input row
            // clears that area.
            sentenceLayout.Margin = new Thickness(10, 5, 10, DeviceDependent.BottomMargin + 5);
            sentenceLayout.Children.Add(microButton);
            sentenceLayout.Children.Add(NewMessageEntry);
            sentenceLayout.Children.Add(imageButton);


            // Set the Content of the Page
            Content = new StackLayout
            {
                Children = {
                    GetNavStack(),
                        ChatList,

                        sentenceLayout
                }
            };


        }

        void ChatListSizeChange(object sender, System.EventArgs e)
        {
            // The scroll is queued on the main thread because it changes the list's UI state.
            Device.BeginInvokeOnMainThread(() =>
            {
                ScrollToEnd();
            });
        }

        /// <summary>
        /// Playback state: at most one active button and message. AudioPlaying is true only between
        /// StartAudio and the next stop, pause, finish or failure.
        /// </summary>
        Button ActiveAudioPlayButton;
        ChatMessage ActiveMessage;
        bool AudioPlaying;

        /// <summary>
        /// Tapping the button that is already active toggles between pause and play. Tapping a
        /// different button first stops any current playback, then makes that button active and
        /// plays its message. For example, if message A is playing and the user taps B, StopAudio
        /// clears A's state and then B starts.
        /// </summary>
        void PlayButtonClicked(object sender, System.EventArgs e)
        {
            
            Button pc = (Button)sender;
            ChatMessage msg = (ChatMessage)pc.CommandParameter;

            // After a pause the active button is cleared, so tapping the same button again takes
            // the lower path and calls StartAudio afresh.
            if (pc == ActiveAudioPlayButton)
            {
                if (AudioPlaying)
                {
                    // Already playing
                    Logger.Log(LogLevel.Info, "Audio is playing, pause it.");
                    PauseAudio(msg);
                }
                else
                {
                    Logger.Log(LogLevel.Info, "Audio is not playing, starting it.");
                    StartAudio(msg);
                }
                return;
            }

            if (AudioPlaying)
            {
                // Playing, stop, before we start a new one
                Logger.Log(LogLevel.Info, "Audio is playing, stopping it, to play another.");
                StopAudio(ActiveMessage);
            }

            ActiveAudioPlayButton = pc;
            StartAudio(msg);


        }

        /// <summary>
        /// Callers must set ActiveAudioPlayButton before calling, because the icon swap below
        /// dereferences it. The message's remoteData flag tells the service whether DataFileName is
        /// remote or local.
        /// </summary>
        void StartAudio(ChatMessage msg)
        {

            Logger.Log(LogLevel.Info, "Playing file: " + msg.DataFileName + " as "+(msg.remoteData?"remote":"local"));
            DependencyService.Get<IAudioService>().SetLoudSpeaker();
            DependencyService.Get<IAudioService>().Play(msg.DataFileName, msg.remoteData);
            ActiveAudioPlayButton.Image = "pausefilled.png";

            AudioPlaying = true;
            ActiveMessage = msg;
        }

        /// <summary>
        /// Resets all three playback fields, so the next tap on any button starts fresh.
        /// </summary>
        void StopAudio(ChatMessage msg)
        {
            DependencyService.Get<IAudioService>().Stop();
            ActiveAudioPlayButton.Image = "playfilled.png";

            AudioPlaying = false;
            ActiveMessage = null;
            ActiveAudioPlayButton = null;
        }

        /// <summary>
        /// Same reset as StopAudio, but the service is told to pause rather than stop.
        /// </summary>
        void PauseAudio(ChatMessage msg)
        {
            DependencyService.Get<IAudioService>().Pause();
            ActiveAudioPlayButton.Image = "playfilled.png";

            AudioPlaying = false;
            ActiveMessage = null;
            ActiveAudioPlayButton = null;

        }

        /// <summary>
        /// Stops recording and reads the clip's duration. Only a duration above 0 creates a
        /// message, so a tap that recorded nothing adds no row.
        /// </summary>
        void MicroBtn_Released(object sender, System.EventArgs e)
        {
            DependencyService.Get<IAudioService>().StopRecording();
            var RecordingDuration = DependencyService.Get<IAudioService>().getRecordingDuration();

            Logger.Log(LogLevel.Info, "Recording Length = " + RecordingDuration);
            if (RecordingDuration > 0)
            {
                var msg = new ChatMessage();
                // Create a "Sending" message
                msg.DataFileName = DependencyService.Get<IAudioService>().GetRecordFileName();
                msg.FileType = DataFileType.Audio;
                msg.Incoming = false;


                // The message is added before posting so it appears at once, whether or not the
                // upload later succeeds.
                Messages.Add(msg);

                // The post runs on a thread-pool thread so the UI stays responsive.
                // SetPostReference is therefore called off the main thread.
                Task.Run(async () =>
                {
                    // The query is the subclass's reference plus an optional admin flag. With the
                    // base reference of "" and AdminChat true, the result is "&admin=1".
                    var result = await msg.PostMessage(GetPostReference() + (AdminChat ? "&admin=1" : ""));
                    // Only a positive result is treated as an id worth storing.
                    if (result > 0)
                    {
                        SetPostReference(result);
                    }
                });
                ScrollToEnd();
            }

        }


        /// <summary>
        /// A false result from StartAudioRecording shows an error alert without awaiting it, so the
        /// handler returns immediately.
        /// </summary>
        void MicroBtn_Pressed(object sender, System.EventArgs e)
        {
            bool res = DependencyService.Get<IAudioService>().StartAudioRecording();

            if (res == false)
            {
                DisplayErrorAlert(Trx.Chat_UnableToRecord).DoNotAwait();
            }
        }

        /// <summary>
        /// Public and virtual so subclasses can replace how typed text is sent.
        /// </summary>
        public virtual void SendMessage(object obj)
        {
            Logger.Log(LogLevel.Info, "Sending Message");
            // Whitespace-only text such as "  " trims to length 0 and is not sent. If the entry or
            // its text is null, the lifted comparison is false. The untrimmed text is what gets
            // sent.
            if (NewMessageEntry?.Text?.Trim()?.Length > 0)
            {
                var msg = new ChatMessage
                {
                    data = NewMessageEntry.Text,
                    Incoming = false,
                    MessageTime = DateTime.Now
                };


                Messages.Add(msg);

                // Scrolls to the new row with animation rather than calling ScrollToEnd.
                ChatList.ScrollTo(msg, ScrollToPosition.MakeVisible, true);

                // The post runs in the background, as in MicroBtn_Released, with the same admin
                // suffix and positive-id rule.
                Task.Run(async () =>
                {
                    var result = await msg.PostMessage(GetPostReference() + (AdminChat ? "&admin=1" : ""));
                    if (result > 0)
                    {
                        SetPostReference(result);
                    }
                });


                NewMessageEntry.Text = "";
            }

            // Focus is restored even when nothing was sent, so the keyboard stays open.
            NewMessageEntry.Focus();

        }

       


        /// <summary>
        /// Captures the height of Content before any keyboard is shown, then subscribes to keyboard
        /// notifications for as long as the page is visible.
        /// </summary>
        protected override void OnAppearing()
        {
            ContentHeight = Content.Bounds.Height;

            DependencyService.Get<IKeyboardNotifications>().KeyboardShowing += Handle_KeyboardShowing;
            DependencyService.Get<IKeyboardNotifications>().StartListening();
            Logger.Log(LogLevel.Info, " Content Height=" + ContentHeight);



            NewMessageEntry?.Focus();
            ScrollToEnd();
        }
        protected override void OnDisappearing()
        {
            Logger.Log(LogLevel.Info, "Disappearing");
            // Removes the handler added in OnAppearing, so repeated appear and disappear cycles do
            // not stack subscriptions.
            DependencyService.Get<IKeyboardNotifications>().KeyboardShowing -= Handle_KeyboardShowing;

            DependencyService.Get<IKeyboardNotifications>().StopListening();
            base.OnDisappearing();
        }


        /// <summary>
        /// Expects the event args to be KeyboardHeightEventArgs, and the cast throws otherwise. The
        /// content is resized to the baseline height minus the keyboard. For example, with
        /// ContentHeight 700 and a 300-unit keyboard it becomes 400. A later report of 0 restores
        /// 700.
        /// </summary>
        void Handle_KeyboardShowing(object sender, System.EventArgs e)
        {
            KeyboardHeightEventArgs args = (KeyboardHeightEventArgs)e;
            Logger.Log(LogLevel.Info, "Keyboard Height: " + args.Height);

            var Difference = args.Height - KeyboardSize;
            KeyboardSize = args.Height;

            // Content Includes all the controls on the page
            var top = this.Content.Bounds.Top;
            var left = this.Content.Bounds.Left;
            var width = this.Content.Bounds.Width;
            var height = this.Content.Bounds.Height;

            Logger.Log(LogLevel.Info, "Current view to: " + left + ", " + top + ", " + width + ", " + height);
            Logger.Log(LogLevel.Info, "Resizing view to: 0, 0, " + width + ", " + (height - Difference));

            // Skips resizing until Content has real bounds, since a zero width or height means
            // layout has not happened yet.
            if (width > 0 && height > 0)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Logger.Log(LogLevel.Info, "Disappering 2");
                    if (this.Content != null)
                        // Layout should be relative to the rest of the page. Not absolute to the page
                        await this.Content.LayoutTo(new Rectangle(left, top, width, ContentHeight - KeyboardSize));
                    ScrollToEnd();
                    Logger.Log(LogLevel.Info, "Disappering 3");
                });
        }

        /// <summary>
        /// Jumps to the last message without animation. An empty list is left alone, since there is
        /// no last item to scroll to.
        /// </summary>
        public void ScrollToEnd()
        {
            if (ChatList != null && Messages.Count > 0)
                ChatList.ScrollTo(Messages[Messages.Count - 1], ScrollToPosition.End, false);
        }

        /// <summary>
        /// The base version returns "". Subclasses override it to supply the reference that
        /// prefixes every post query.
        /// </summary>
        public virtual string GetPostReference()
        {
            return "";
        }

        /// <summary>
        /// Receives the positive id returned by a post. It is called from a background thread, and
        /// the base version ignores it.
        /// </summary>
        public virtual void SetPostReference(long id)
        {

        }

        /// <summary>
        /// Audio service callback at the end of playback. The null check covers the case where a
        /// stop or pause has already cleared the button.
        /// </summary>
        public void PlayingFinished()
        {
            Logger.Log(LogLevel.Info, "Playing Finished.");
            if (ActiveAudioPlayButton != null)
                ActiveAudioPlayButton.Image = "playfilled.png";

            AudioPlaying = false;
            ActiveMessage = null;
            ActiveAudioPlayButton = null;
        }

        /// <summary>
        /// Same reset as PlayingFinished, so a failed file leaves every button showing play and
        /// lets any message be started again.
        /// </summary>
        public void PlayingFailed()
        {
            Logger.Log(LogLevel.Info, "Playing Failed.");
            if (ActiveAudioPlayButton != null)
                ActiveAudioPlayButton.Image = "playfilled.png";

            AudioPlaying = false;
            ActiveMessage = null;
            ActiveAudioPlayButton = null;
        }


        /// <summary>
        /// Only logs. Playback state changes on tap in StartAudio, not when the service reports
        /// readiness.
        /// </summary>
        public void ReadyToPlay()
        {
            Logger.Log(LogLevel.Info, "Ready to Play.");
        }

    }
}
