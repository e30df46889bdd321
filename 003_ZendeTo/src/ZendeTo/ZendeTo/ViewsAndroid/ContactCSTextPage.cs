/*
 * A modal page where the user types a help request and sends it through the "SendHelp" API call.
 * The request can be tagged with a reference type and id. The draft is kept in the static
 * helpText, so it survives closing and reopening the page. It is saved when the page disappears
 * and when the request is sent. The reply comes back as the MessagingCenter message
 * "APIResponseSendHelp" and is handled on the main thread.
 */
using System;
using System.ComponentModel;
using ZendeTo;
using Xamarin.Forms;

namespace ZendeTo
{
  public class ContactCSTextPage : CustomContentDetailPage
  {
    /// <summary>
    /// Because this is static, every instance of the page shares it, and the draft outlives a
    /// single page.
    /// </summary>
    static string helpText = "";

    Editor HelpDesc;   

    ReferenceType referenceType;
    long referenceId;
    

    public ContactCSTextPage(ReferenceType refType = ReferenceType.None, long refId = 0)
    {
      TerminationMethod = PageTerminationMethod.ModalPop;
      referenceType = refType;
      referenceId = refId;
      menuType = MenuType.Back;

      HelpDesc = new Editor{
        Text = helpText,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
      };     

      var sl = new StackLayout{

        Children = {
          GetNavStack(),
          HelpDesc,          
          new Button { 
            Text = Translation.GetText(Trx.General_Submit),                          
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Green,
            TextColor = Color.White,
            Margin = new Thickness(10,10,10,DeviceDependent.BottomMargin),
            Command = new Command(SendRequest)
          }
        }
      };      
      Content = sl;
      // The result of SendRequest comes back through this subscription and not as a return value
      // from ApiCall.
      MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSendHelp", SendHelpResponse);     
    }

    void SendHelpResponse(APICall arg1, JsonObj json)
    {
      Device.BeginInvokeOnMainThread(async () => {
        await BaseApp.UnblockInterface();

        // A msg_no of 200 counts as success. Clearing the editor before ClosePage means that, when
        // the page disappears, OnDisappearing stores an empty draft. On failure the draft is kept
        // so the user can retry.
        if (json.getInt("msg_no") == 200)
        {
          await DisplaySuccessAlert(Trx.General_RequestSent);
          HelpDesc.Text = "";
          ClosePage ();
        }
        else
        {
          await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
        }        
      });
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // The editor is refilled from the shared draft on every appearance, not only when the page
      // is built.
      HelpDesc.Text = helpText;

      HelpDesc.Focused += OnKeyboardPresent;
      HelpDesc.Unfocused += OnKeyboardNotPresent;  

      HelpDesc.Focus();
    }

    protected override void OnDisappearing()
    {
      helpText = HelpDesc.Text;
      HelpDesc.Focused -= OnKeyboardPresent;
      HelpDesc.Unfocused -= OnKeyboardNotPresent;       

      base.OnDisappearing();
    } 

    void SendRequest (object obj)
    {
      var refId = "";

      if (referenceType != ReferenceType.None)
      {
        // The reference is added only when a type is given. For example, a type whose value is 3
        // with id 42 adds "&RefType=3&RefId=42".
        refId = "&RefType="+(int)referenceType +"&RefId="+referenceId;
      }

      helpText = HelpDesc.Text;
      // The description is URL-encoded so that spaces or "&" in the text don't break the query
      // string.
      BaseApp.ApiCall("SendHelp","&desc="+APICall.UrlEncode(helpText)+refId,true,true,this).DoNotAwait();
    }
      
  }
}
