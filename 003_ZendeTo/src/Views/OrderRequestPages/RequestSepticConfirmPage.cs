/*
 * Shows the last review screen for a septic order and then submits it. The constructor takes the
 * order being edited or the new one, based on GenericOrder.ModifyingOrder. It then lays out
 * location, size and payment frames, and tapping any of them goes back to that entry page.
 * NextClicked blocks the interface while the order is submitted. If that works, it records the
 * order, clears the active entry and returns to the main page. If it fails, it shows an error and
 * leaves the order as it is.
 */
using System;
using Xamarin.Forms;

using Xamarin.Forms.Maps;


namespace ZendeTo
{
  public class RequestSepticConfirmPage : BaseRequestConfirmPage
  {
    SepticOrder activeOrder;

    public RequestSepticConfirmPage()
    {
      // The location and size pages choose their order by the same flag, so all of these pages
      // edit one shared order object.
      activeOrder = GenericOrder.ModifyingOrder ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;

      title = Translation.GetText(Trx.Order_ConfirmSepticRequest);

      var grid = new Grid{
        HorizontalOptions = LayoutOptions.Center,
      };

      var sizeFrame = new Frame
      {
        BackgroundColor = Color.Blue,
        Content = new StackLayout
        {
          VerticalOptions = LayoutOptions.FillAndExpand,
          Children = {   
            new Label(){
              Text = Translation.GetText(Trx.General_Size) + ":", 
              TextColor = Color.Aqua,                            
              FontAttributes = FontAttributes.Bold,
              FontSize = DeviceDependent.FontSize(20),           
              VerticalOptions = LayoutOptions.Start,
              HorizontalOptions = LayoutOptions.Center
            },
            new Image{
              Source = activeOrder.GetSizePicture()            
            },
            new Label{
              Text = activeOrder.GetSizeLabel(),
              TextColor = Color.White,     
              VerticalOptions = LayoutOptions.FillAndExpand,
              HorizontalOptions = LayoutOptions.Center,
              VerticalTextAlignment = TextAlignment.Center              
            }
          }
        }
      };
      // Tapping the size summary reopens the size picture page, so the user can change the size
      // before submitting.
      var sizeTap = new TapGestureRecognizer{ 
        Command = new Command(() =>  MainLink.GotoPage("RequestSepticPictureSizePage") )
      };

      sizeFrame.GestureRecognizers.Add(sizeTap);
      grid.Children.Add (sizeFrame, 0, 0);

      var paymentFrame = GetPaymentFrame(activeOrder, "RequestSepticPaymentPage", false);

      var sl = new StackLayout{ Children = { 
          GetLocationFrame(activeOrder.Loc,"RequestSepticLocationPage"),
          grid, 
          paymentFrame
        }
      };

      ShowContent(sl);
    }

    public override void BackClicked(object obj)
    {      
      // Back goes to the payment page, which is the step just before this confirmation.
      MainLink.GotoPage ("RequestSepticPaymentPage");
    }

    public override void NextClicked(object obj)
    {         
      // The blocking overlay, the submit call, the alert and the navigation all run inside one
      // async lambda on the main thread.
      Device.BeginInvokeOnMainThread (async () =>
      {
        await BaseApp.BlockInterface();
        // The same flag that chose the order also chooses the submit call, so an edited order is
        // sent as a modification and not as a new order.
        var respOk = GenericOrder.ModifyingOrder ? await activeOrder.SubmitOrderModification () : await activeOrder.SubmitOrderAsync ();
        await BaseApp.UnblockInterface ();

        if (respOk)
        {
          activeOrder.OrderDate = DateTime.Now;
          // An order being modified may already be in the list, so this check stops it from being
          // added twice.
          if (!GenericOrder.All.Contains (activeOrder))
            GenericOrder.All.Add (activeOrder);
          Console.WriteLine ("Going to main page");
          // The reset and the flag clear happen only after the order is stored. The next request
          // then starts from a fresh new-order entry.
          SepticOrder.ResetActiveOrder ();
          GenericOrder.ModifyingOrder = false;
          BaseApp.GotoMainPage ();
        }
        else
        {
          await DisplayErrorAlert (Trx.Error_UnableToCompleteRequest);
        }
      });

    }
   
  }
}
