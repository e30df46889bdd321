/*
 * Asks for a free-text description of the vehicle to be towed, in an editor filled in from the
 * active tow order. Back and Next both copy the editor text onto the order before navigating. Next
 * also requires ValidDescription to pass, and otherwise shows the prompt as an error. Appearing
 * and disappearing attach and detach the keyboard handlers and move focus to the editor.
 */
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using ZendeTo;

namespace ZendeTo
{
  public class RequestTowItemDescPage : BaseOrderRequestPage
  {

    Button BackButton;
    Button NextButton;
    TowOrder activeTowOrder;
    Editor DescEditor;

    public RequestTowItemDescPage() : base(true)
    {
      string titleText = Translation.GetText (Trx.Tow_DescribeAuto);
      string titleIcon = "icons8text30.png";

      // The flag chooses either the order being modified or the new tow order. The editor starts
      // from that order's Description.
      activeTowOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;

      DescEditor = new Editor {
        Text = activeTowOrder.Description,
        VerticalOptions = LayoutOptions.FillAndExpand,
      };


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

      sl.Children.Add(DescEditor);

      sl.Children.Add (NavigationButtons);
      Content = sl;
    }


    public void BackClicked(object obj)
    {
      // The text is saved before going back. When the user returns, the page refills the editor
      // from the order.
      activeTowOrder.Description = DescEditor.Text;
      MainLink.GotoPage ("RequestTowPhotoChoosePage");
    }

    public void NextClicked(object obj)
    {      
      activeTowOrder.Description = DescEditor.Text;
      // The validity rule is in TowOrder. If it fails, the user stays here and sees the prompt
      // text reused as the error message.
      if (activeTowOrder.ValidDescription ()) {      
        MainLink.GotoPage ("RequestTowPaymentPage");
      }
      else
      {
        DisplayErrorAlert(Trx.Tow_DescribeAuto).DoNotAwait();       
      }
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Handlers are added here and removed in OnDisappearing. This keeps one subscription per
      // visit, so repeated visits don't stack handlers.
      DescEditor.Focused += OnKeyboardPresent;
      DescEditor.Unfocused += OnKeyboardNotPresent;

      // The handlers are attached before focusing. Because of this, the Focused event raised by
      // this call already reaches OnKeyboardPresent.
      DescEditor.Focus ();
    }

    protected override void OnDisappearing()
    {
      DescEditor.Focused -= OnKeyboardPresent;
      DescEditor.Unfocused -= OnKeyboardNotPresent;

      base.OnDisappearing();
    }  

  }
}
