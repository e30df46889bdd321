/*
 * Shows one conversation's messages through BaseChatPage and adds header buttons for the linked
 * order and for a call. Each time the page appears it marks itself as the shown instance and
 * reloads the messages of a saved conversation from the backend, merging them in. It supplies the
 * conversation's post reference to the base page and takes the server id the first time it is
 * given one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
    public class ChatPage : BaseChatPage
    {
        public Conversation conversation;
        /// <summary>
        /// Points to the page currently on screen; it is set in OnAppearing and cleared in
        /// OnDisappearing.
        /// </summary>
        public static ChatPage ShownInstance;
        public CallAction CallAction;

        public ChatPage(Conversation conv, bool admin = false, SourcePageType source = SourcePageType.NotDefined, CallAction callAction = null) : base(conv.ChatMessages, admin)
        {
            this.CallAction = callAction;
            conversation = conv;
            if (admin)
            {
                Logger.Log(LogLevel.Info, "Ref Type=" + conv.tempRefType + ", Ref Id=" + conv.tempIdRef);
                // The Order button is added only for admins, when the chat references an order and
                // the page was not opened from that order's detail page.
                if (conv.tempRefType == (int)ReferenceType.Order && source != SourcePageType.OrderDetail)
                {
                    Logger.Log(LogLevel.Info, "Adding Order Button");
                    TopMenuButtons.Add(new Button
                    {
                        TextColor = Color.White,
                        BackgroundColor = Color.Blue,
                        Text = "  Order  ",
                        Command = new Command(async () =>
                        {
                            var order = GenericOrder.GetOrder(conv.tempIdRef, OrderListType.Admin);
                            if (order == null)
                                order = await GenericOrder.FetchOrderAsync(conv.tempIdRef, OrderListType.Admin);
                            if (order != null)
                            {
                                // Param1 is 1 when a customer is either party and 2 otherwise.
                                bool fromCustomer = conversation.Party == ConversationParty.Customer || conversation.RemoteParty == ConversationParty.Customer;
                                await BaseApp.ShowModalPage(new OrderDetailPage(order, OrderListType.Admin, OrderDetailPageType.Action,
                                    new SourcePage { SourceType = SourcePageType.Chat, Param1 = (fromCustomer ? 1 : 2) }));
                            }
                        })
                    });
                }
            }

            //Adding Call Menu Item
            if (admin || (conversation.Party != ConversationParty.Admin && conversation.RemoteParty != ConversationParty.Admin))
            {
                // The Call button is shown to admins, or when neither side of the conversation is
                // Admin.
                TopMenuButtons.Add(new Button
                {
                    TextColor = Color.White,
                    BackgroundColor = Color.Blue,
                    Text = "  " + Translation.GetText(Trx.General_Call) + "  ",
                    Command = new Command(CallCustomer)
                });
            }

            ShowContent();
        }

        public override void InitializeItems()
        {
            base.InitializeItems();
        }

        protected override void OnAppearing()
        {
            ShownInstance = this;
            base.OnAppearing();
            // An unsaved conversation (Id 0) has nothing on the server to load, so the fetch is
            // skipped.
            if (conversation.Id > 0)
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var res = await APICall.CallAndWaitAsync("GetChats", "&id=" + conversation.Id);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (res.getInt("msg_no") == 200)
                        {
                            conversation.UpdateMessagesFromJson(res);
                        }
                        else
                        {
                            OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
                        }
                    });
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ShownInstance = null;
        }

        public override string GetPostReference()
        {
            return conversation.getPostReference();
        }

        public override void SetPostReference(long id)
        {
            // Assigns only while Id is 0, so a locally created chat takes its server id once, and
            // later posts use "&idChat=".
            if (conversation.Id == 0)
            {
                conversation.Id = id;
            }
        }

        /// <summary>
        /// A supplied CallAction takes priority; otherwise a saved conversation calls "h" plus its
        /// id, for example "h42" for Id 42, and an unsaved conversation shows an error.
        /// </summary>
        public void CallCustomer()
        {
            if (CallAction != null)
            {
                Logger.Log(LogLevel.Info, "Call Ref=" + CallAction.Reference);
                OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new InCallPage(CallAction.Reference, CallAction.Label, PageTerminationMethod.ModalPop, new List<NameValueItem>())));
            }
            else if (conversation.Id > 0)
                OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new InCallPage("h" + conversation.Id, "Customer", 
                    PageTerminationMethod.ModalPop, new List<NameValueItem>())));
            else
            {
                OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
            }
        }
    }
}
