/*
 * Collects the tank volume for the septic order using an on-screen numeric keypad. Each key press
 * edits the text buffer sSize. The buffer is parsed into activeOrder.WellSize after every accepted
 * key and shown in SizeLabel with a cubic-metre suffix. Back and Next only navigate, because the
 * size is already stored on the order by the time they run.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using ZendeTo;

namespace ZendeTo
{
  public class RequestSepticSizePage : BaseOrderRequestPage
  {

    Button BackButton;
    Button NextButton;
    SepticOrder activeOrder;
    Label SizeLabel;

    /// <summary>
    /// Holds the keypad input typed so far. It starts as the order's current WellSize converted to
    /// text.
    /// </summary>
    string sSize;

    public RequestSepticSizePage() : base(true)
    {
      activeOrder = GenericOrder.ModifyingOrder ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;
      sSize = activeOrder.WellSize.ToString();

      string titleText = "Enter Tank Size";
      string titleIcon = "icons8size30.png";     

      BackButton = new Button {
        Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
        BackgroundColor = Color.Orange,
        TextColor = Color.White,      
        FontAttributes = FontAttributes.Bold,   
        FontSize = DeviceDependent.FontSize(18),
        Margin = new Thickness(0, 0, 10, 0)
      };
      BackButton.Command = new Command(BackClicked);
      NextButton = new Button {
        Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
        BackgroundColor = Color.Blue,
        TextColor = Color.White,      
        FontAttributes = FontAttributes.Bold,   
        FontSize = DeviceDependent.FontSize(18),
        Margin = new Thickness(10, 0, 0, 0)
      };
      NextButton.Command = new Command(NextClicked);

      SizeLabel = new Label {
        Text = sSize+" m³",       
        TextColor = Color.White,          
        FontSize = DeviceDependent.FontSize(25),
        HorizontalOptions = LayoutOptions.Center,
        Margin = new Thickness(0, 0, 0, DeviceDependent.proportionalHeight(20))                
      };

      // This is a 3-by-4 keypad. Digits 1 to 9 fill three rows, and the fourth row holds ".", "0"
      // and "C". Each Add call takes the column and then the row.
      var NumPad = new Grid {                                
        HorizontalOptions = LayoutOptions.Center,         
        Margin = new Thickness(DeviceDependent.proportionalWidth(20),0,DeviceDependent.proportionalWidth(20),0),
      };
      NumPad.Children.Add(NumPadButton("1"), 0, 0);
      NumPad.Children.Add(NumPadButton("2"), 1, 0);
      NumPad.Children.Add(NumPadButton("3"), 2, 0);
      NumPad.Children.Add(NumPadButton("4"), 0, 1);
      NumPad.Children.Add(NumPadButton("5"), 1, 1);
      NumPad.Children.Add(NumPadButton("6"), 2, 1);
      NumPad.Children.Add(NumPadButton("7"), 0, 2);
      NumPad.Children.Add(NumPadButton("8"), 1, 2);
      NumPad.Children.Add(NumPadButton("9"), 2, 2);
      NumPad.Children.Add(NumPadButton("."), 0, 3);
      NumPad.Children.Add(NumPadButton("0"), 1, 3);
      NumPad.Children.Add(NumPadButton("C"), 2, 3);

      var NavigationButtons = new Grid
      {                                
        HorizontalOptions = LayoutOptions.Center,         
        Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
      };
      NavigationButtons.Children.Add(BackButton, 0, 0);
      NavigationButtons.Children.Add(NextButton, 1, 0);

      var sl = new StackLayout{};     

      sl.Children.Add(GetNavStack());

      sl.Children.Add(new StackLayout()
      { 
        Orientation = StackOrientation.Horizontal,
        Margin = new Thickness(10, 5, 10, 5),
        Children = { 
          new Image {
            Source = titleIcon,
          },
          new Label { 
            Text = titleText,
            TextColor = Color.White,
            FontSize = DeviceDependent.FontSize(24),          
          }
        }
      });

      sl.Children.Add (new StackLayout{ Children = {new StackLayout {VerticalOptions = LayoutOptions.CenterAndExpand, Children = {SizeLabel,NumPad}}}, VerticalOptions = LayoutOptions.FillAndExpand});
      sl.Children.Add (NavigationButtons);
      Content = sl;
    }


    public void BackClicked(object obj)
    {      
      MainLink.GotoPage ("RequestSepticLocationPage");
    }

    public void NextClicked(object obj)
    {      
      MainLink.GotoPage ("RequestSepticConfirmPage");
    }

    Button NumPadButton(string text)
    {
      // The clear key "C" uses inverted colours so it stands out from the digit keys.
      var background = text == "C" ? Color.Orange : Color.White;
      var txtColor   = text == "C" ? Color.White : Color.Blue;

      var btn = new Button {
        Text = text,
        BackgroundColor = background,
        TextColor = txtColor,
        FontSize = DeviceDependent.FontSize(24),
        FontAttributes = FontAttributes.Bold,
        Padding = new Thickness (DeviceDependent.proportionalWidth (25))
      };

      // Each lambda captures its own key text, so every button reports the key it shows.
      btn.Command = new Command (() =>  ButtonPressed(text) );

      return btn;
    }

    void ButtonPressed (string s)
    {      
      // Clear resets both the buffer and the stored size to zero, so the two stay in step.
      if (s == "C")
      {
        sSize = "0";
        activeOrder.WellSize = 0;        
      }
      else
      {
        // A second decimal point is ignored so the buffer stays a valid number. For example, "2.5"
        // plus "." stays "2.5". This early return also skips the label update.
        if (s == "." && sSize.Contains("."))
        {
          return;
        }        

        // A leading zero is replaced by a digit, so "0" then "7" gives "7" and not "07". A point
        // is still appended, so "0" then "." gives "0.".
        if (sSize == "0" && s !="."){
          sSize = s;        
        }
        else
        {
          sSize = sSize + s;        
        }

        // Parsing with the invariant culture makes "." the decimal separator on any device locale.
        // For example, "12.5" gives 12.5 and "0." gives 0. A failed parse sets WellSize to 0.
        double.TryParse(sSize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out activeOrder.WellSize);
      }

      // The label shows the raw buffer, so a trailing point like "3." stays visible while the user
      // types.
      SizeLabel.Text = sSize+" m³";
    }
  }
}
