/*
 * A base page that lays out NButtons tappable frames, numbered from 1, above a Back/Next bar. It
 * leaves their text, images, colours and stored choice to virtual hooks that a subclass overrides.
 * The subclass sets its fields and then calls DisplayComponents, which asks each hook once per
 * button and keeps the created views in parallel lists indexed by button number minus one. Tapping
 * a frame goes through SelectButton, which clears the old highlight, stores the choice via
 * SetValue and highlights the new one, then fires NextClicked when AutoNextOnChoice is on.
 * RefreshButtons later re-reads the text hooks into the existing views.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class BaseRequestButtonListPage : BaseOrderRequestPage
    {
        public Button BackButton;
        public Button NextButton;

        /// <summary>
        /// The number of buttons that DisplayComponents builds, and the upper bound that GetButton
        /// accepts. It is fixed by the constructor.
        /// </summary>
        int NButtons;
        Trx TitleTxt;

        /// <summary>
        /// These are parallel lists: index i holds the views of button i + 1. Only
        /// DisplayComponents fills them, so RefreshButtons, HighlightSelection and
        /// UnHighlightSelection depend on it having run first.
        /// </summary>
        List<Frame> Buttons = new List<Frame>();
        List<Label> MainLabels = new List<Label>();
        List<Image> MainImages = new List<Image>();
        List<Label> TopLabels = new List<Label>();
        List<Label> RightLabels = new List<Label>();
        List<HtmlLabel> BottomLabels = new List<HtmlLabel>();
        String TitleImage = "";
        public Color TopLabelTextColor = Color.White;

        /// <summary>
        /// When true, tapping a choice also triggers NextClicked right after the choice is stored.
        /// </summary>
        public bool AutoNextOnChoice = true;
        public int RightLabelFontSize = 20;
        public int MainLabelFontSize = 30;

        /// <summary>
        /// An optional view placed between the title row and the scrolling list. It is shown only
        /// if assigned before DisplayComponents runs.
        /// </summary>
        public View ViewUnderTitle;

        /// <summary>
        /// Read only when DisplayComponents builds the Next button. Pay gives a blue
        /// confirm-and-pay button; any other value gives a green Next.
        /// </summary>
        public NextButtonType nextButtonType;

        public BaseRequestButtonListPage(Trx title, String titleImage, int nButtons, bool useCustomOrderNavigation = true) : base(useCustomOrderNavigation)
        {
            TitleTxt = title;
            TitleImage = titleImage;
            NButtons = nButtons;
        }

        /// <summary>
        /// Builds the whole page content. The fields above and all the hooks are read here, so the
        /// subclass must be ready to answer them before this call.
        /// </summary>
        public void DisplayComponents()
        {
            StackLayout body = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            for (int i = 0; i < NButtons; i++)
            {
                // Copies the index into a per-iteration local so each tap lambda captures its own
                // button number. Capturing the loop variable i directly would give every lambda
                // the value NButtons, since C# shares one i across all for-loop iterations.
                int iBtn = i + 1;
                //Main Label
                Label MainLabel = new Label
                {
                    Text = GetButtonText(iBtn),
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = DeviceDependent.FontSize(MainLabelFontSize),
                };
                MainLabels.Add(MainLabel);
                //Main Image
                String img = GetImageName(iBtn);
                // An empty name from GetImageName hides the image, leaving only the labels.
                Image MainImage = new Image
                {
                    Source = img,
                    IsVisible = (img.Length > 0)
                };
                MainImages.Add(MainImage);
                //Right Label - Usually Price
                Label RightLabel = new Label
                {
                    Text = GetButtonRightText(iBtn),
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = DeviceDependent.FontSize(RightLabelFontSize)
                };
                RightLabels.Add(RightLabel);
                //Bottom Label - Usually Description
                HtmlLabel BottomLabel = new HtmlLabel()
                {
                    Text = GetButtonBottomText(iBtn),
                    TextColor = GetButtonBottomTextColor(iBtn),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = DeviceDependent.FontSize(20),
                    HorizontalOptions = LayoutOptions.Center
                };
                BottomLabels.Add(BottomLabel);
                //Top Label
                Label TopLabel = new Label
                {
                    Text = GetButtonTopText(iBtn),
                    TextColor = TopLabelTextColor,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = DeviceDependent.FontSize(20)
                };
                TopLabels.Add(TopLabel);
                //Button
                Frame frame = new Frame
                {
                    Padding = DeviceDependent.proportionalHeight(10),
                    BackgroundColor = ButtonColor(iBtn),
                    Content = new StackLayout
                    {
                        Children = {
                            TopLabel,
                            new StackLayout
                            {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Children = {
                                        MainImage,
                                        MainLabel,
                                        RightLabel
                                    }
                            },
                            BottomLabel
                        }
                    },
                    GestureRecognizers = {
                        new TapGestureRecognizer{Command=new Command(()=>{
                            // Runs on tap. The stored value and the highlight are updated before
                            // any navigation happens.
                            SelectButton(iBtn);
                            if (AutoNextOnChoice)
                                NextClicked(null);
                        })}
                    }
                };
                Buttons.Add(frame);
                body.Children.Add(frame);
            }

            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked)
            };
            NextButton = new Button
            {
                Text = "  " + Translation.GetText((this.nextButtonType == NextButtonType.Pay) ? Trx.General_ConfirmAndPay : Trx.General_Next) + " »  ",
                BackgroundColor = (this.nextButtonType == NextButtonType.Pay) ? Color.Blue : Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked)
            };

            Grid grid = new Grid
            {
                Margin = new Thickness(10, 0, 10, DeviceDependent.BottomMargin + 5),
                HeightRequest = DeviceDependent.BottomBtnHeight(),
                MinimumHeightRequest = DeviceDependent.BottomBtnHeight()
            };
            // Back fills column 0 and Next fills column 1 of the grid's single row.
            grid.Children.Add(BackButton, 0, 0);
            grid.Children.Add(NextButton, 1, 0);

            StackLayout stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    GetNavStack(),
                    new StackLayout{
                        Orientation=StackOrientation.Horizontal,
                        Margin=new Thickness(10,5,10,5),
                        Children=
                        {
                            new Image{ Source=TitleImage},
                            new Label{ Text=Translation.GetText(TitleTxt),TextColor=Color.White, FontSize=DeviceDependent.FontSize(24) },
                        }
                    }
                }
            };
            if (ViewUnderTitle != null)
            {
                stackLayout.Children.Add(ViewUnderTitle);
            }
            stackLayout.Children.Add(new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = body
            });
            stackLayout.Children.Add(grid);
            Content = stackLayout;

            // Marks the button for a value that is already stored, for example when the order
            // already holds a choice as the page opens.
            HighlightSelection();
        }

        public virtual String GetButtonTopText(int iBtn)
        {
            return "";
        }

        public virtual String GetButtonBottomText(int iBtn)
        {
            return "";
        }

        public virtual Color GetButtonBottomTextColor(int iBtn)
        {
            return Color.White;
        }

        public virtual String GetButtonRightText(int iBtn)
        {
            return "";
        }

        /// <summary>
        /// Re-reads the text hooks for every button into the existing labels and resets the
        /// bottom-label colours. HighlightSelection then turns the selected button's labels blue
        /// again.
        /// </summary>
        public void RefreshButtons()
        {
            for (int i = 0; i < NButtons; i++)
            {
                MainLabels[i].Text = GetButtonText(i + 1);
                BottomLabels[i].Text = GetButtonBottomText(i + 1);
                BottomLabels[i].TextColor = GetButtonBottomTextColor(i + 1);
                RightLabels[i].Text = GetButtonRightText(i + 1);
            }
            HighlightSelection();
        }

        /// <summary>
        /// By default Back and Next close the page with an empty target; subclasses override them
        /// to pick the next page.
        /// </summary>
        public virtual void BackClicked(Object obj)
        {
            ClosePage("");
        }
        public virtual void NextClicked(Object obj)
        {
            ClosePage("");
        }
        /// <summary>
        /// Returns 0 for no selection. Subclasses return the 1-based number of the button that
        /// matches their stored value.
        /// </summary>
        public virtual int GetCurrentValue()
        {
            return 0;
        }

        /// <summary>
        /// Stores the choice for 1-based button iBtn; the base page keeps no value.
        /// </summary>
        public virtual void SetValue(int iBtn)
        {
        }

        public void SelectButton(int iBtn)
        {
            // The old highlight is cleared while GetCurrentValue still reports the old value,
            // because SetValue replaces it. With nothing selected (0) there is no frame to reset.
            if (GetCurrentValue() > 0)
                UnHighlightSelection();
            SetValue(iBtn);
            HighlightSelection();
        }

        public void HighlightSelection()
        {
            int iBtn = GetCurrentValue();
            Logger.Log(LogLevel.Info, "Selected value is " + iBtn);
            // GetButton returns null for 0 or for any number outside 1..NButtons, so an unset or
            // unknown value leaves every button unchanged.
            Frame F = GetButton(iBtn);
            if (F != null)
            {
                F.BackgroundColor = Color.White;
                MainLabels[iBtn - 1].TextColor = Color.Blue;
                BottomLabels[iBtn - 1].TextColor = Color.Blue;
                Logger.Log(LogLevel.Info, "Setting button select color to Blue");
            }
        }

        public void UnHighlightSelection()
        {
            int iBtn = GetCurrentValue();
            Logger.Log(LogLevel.Info, "UnSelected Value is " + iBtn);
            Frame F = GetButton(iBtn);
            if (F != null)
            {
                // Restores the colours the button had when it was built, taken from the same
                // hooks.
                F.BackgroundColor = ButtonColor(iBtn);
                MainLabels[iBtn - 1].TextColor = Color.White;
                BottomLabels[iBtn - 1].TextColor = GetButtonBottomTextColor(iBtn);
                Logger.Log(LogLevel.Info, "Setting button select color to " + GetButtonBottomTextColor(iBtn));
            }

        }

        public Frame GetButton(int iBtn)
        {
            // Accepts only 1..NButtons and maps the number to list index iBtn - 1.
            if (iBtn > 0 && iBtn <= NButtons)
                return Buttons[iBtn - 1];
            return null;
        }

        public virtual Color ButtonColor(int i)
        {
            // Buttons 1 to 6 get fixed shades whose green channel falls from EE to 99, and any
            // later button is plain blue. Subclasses may override this method to colour buttons
            // another way.
            switch (i)
            {
                case 1: return Color.FromHex("00EEFF");
                case 2: return Color.FromHex("00DDFF");
                case 3: return Color.FromHex("00CCFF");
                case 4: return Color.FromHex("00BBFF");
                case 5: return Color.FromHex("00AAFF");
                case 6: return Color.FromHex("0099FF");
                default: return Color.Blue;
            }
        }

        public virtual String GetImageName(int iBtn)
        {
            return "";
        }

        public virtual String GetButtonText(int iBtn)
        {
            return "";
        }

    }
}
