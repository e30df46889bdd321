/*
 * Shows a delivery offer as a map notification page with Accept and Decline buttons, and rings
 * until the user answers or the page disappears. Each button handler stops the ring and blocks the
 * interface on the main thread. It then sends the response on a background task. Back on the main
 * thread it unblocks the interface and either closes the page or shows an error. After a
 * successful Accept, the order's detail page opens.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class NotificationDeliveryOfferPage : BaseMapNotificationPage
	{
		/// <summary>
		/// Order behind the offer; used for the response call and for the detail page opened after
		/// acceptance.
		/// </summary>
		DeliveryOrder GOrder;

		public NotificationDeliveryOfferPage(Position targetPosition, DeliveryOrder order, PageTerminationMethod terminationMethod) :
			base(targetPosition, order.FromLoc.position, order.Id, Translation.GetText(Trx.Delivery_DeliveryRequest), terminationMethod)
		{
			GOrder = order;

			GreenButton.Text = "  " + Translation.GetText(Trx.General_Accept) + "  ";
			RedButton.Text = "  " + Translation.GetText(Trx.General_Decline) + "  ";

			// The ring starts with construction and is stopped by either button or by
			// OnDisappearing.
			DependencyService.Get<IAudioService>().PlayNotificationRing();
		}

		public override void GreenClicked(object obj)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				DependencyService.Get<IAudioService>().StopNotificationRing();

				await BaseApp.BlockInterface();

				// The response runs on a thread-pool task that is not awaited, so the main thread
				// stays free while the interface is blocked.
				OtherExtensions.DoNotAwait(Task.Run(async () => 
				{
					var respOK = await GOrder.RespondToOfferAndWait(1);

					Device.BeginInvokeOnMainThread(async () =>
					{
						// Unblocking comes before the result check, so a failed response does not
						// leave the interface locked.
						await BaseApp.UnblockInterface();

						if (respOK)
						{
							// The offer page is closed first, then the detail page is shown
							// modally without being awaited.
							await ClosePageAsync();
							OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new OrderDetailPage(GOrder, OrderListType.Driver, OrderDetailPageType.Action), true));
						}
						else
							await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
					});
				}));
			});
		}

		public override void RedClicked(object obj)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				DependencyService.Get<IAudioService>().StopNotificationRing();

				await BaseApp.BlockInterface();

				OtherExtensions.DoNotAwait(Task.Run(async () =>
				{
					// Same flow as accept but passes 2, and on success it only closes the page.
					var respOK = await GOrder.RespondToOfferAndWait(2);

					Device.BeginInvokeOnMainThread(async () =>
					{
						await BaseApp.UnblockInterface();

						if (respOK)
							ClosePage();
						else
							await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
					});
				}));
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Stops the ring when the page leaves by a route other than the buttons.
			DependencyService.Get<IAudioService>().StopNotificationRing();
		}
	}
}
