/*
 * Base for order request pages that, unless the constructor is passed false, builds an orange
 * custom navigation bar holding a translated label and a cancel button. Cancelling clears the
 * static GenericOrder.ModifyingOrder flag, asks activeOrderEntry, when set, to cancel its
 * modifications, then returns to the main page.
 */
using Xamarin.Forms;


namespace ZendeTo
{  
  public class BaseOrderRequestPage : CustomContentDetailPage
  {
    /// <summary>
    /// May stay null, in which case cancelling only clears the flag and navigates.
    /// </summary>
    public GenericOrder activeOrderEntry;

    public BaseOrderRequestPage(bool useCustomOrderNavigation = true)
    {
      if (useCustomOrderNavigation)
      {
        SetNavigation();
      }
    }

    public void SetNavigation()
    {
      // Read at call time: while an order is being modified no menu is shown, otherwise a back
      // menu.
      menuType = GenericOrder.ModifyingOrder ? MenuType.None : MenuType.Back;
      TerminationMethod = PageTerminationMethod.GotoMainPage;

      // Top margin is 35 when the device reports iPhoneX, otherwise 20.
      var statusTrim = DependencyService.Get<IAppVersion>().GetDeviceType == DeviceType.iPhoneX ? 35 : 20;

      CustomNavigationStack = new StackLayout{             
        Margin = new Thickness(0, statusTrim, 0, 0),
        Padding = new Thickness(10,0,10,0),
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = Color.Orange,
        Children = {               
          new Label { 
            Text = Translation.GetText(Trx.Order_ModifyingOrder),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Color.White,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            FontSize = DeviceDependent.FontSize(18)
          },         
          new Button {             
            Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ",             
            BackgroundColor = Color.Red,
            TextColor = Color.White,            
            Command = new Command(() =>
            {
              // Cleared first, so a later SetNavigation call picks MenuType.Back.
              GenericOrder.ModifyingOrder = false;             

              if (activeOrderEntry != null)
              {
                activeOrderEntry.CancelModifications();
              }

              BaseApp.GotoMainPage();
            })
          }
        }
      }; 
    }
  }
}
