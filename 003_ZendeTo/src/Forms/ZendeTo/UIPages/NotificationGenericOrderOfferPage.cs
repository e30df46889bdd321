/*
 * Offers a generic order through the same map notification page, with Accept and Decline buttons
 * but no ring. The base page is given (0, 0) as its second position. Each handler blocks the
 * interface on the main thread, then sends the response on a background task. Back on the main
 * thread it unblocks the interface. On success Accept closes the page and opens the order detail,
 * and Decline only closes it; on failure either one shows an error.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class NotificationGenericOrderOfferPage : BaseMapNotificationPage
	{
		/// <summary>
		/// Order behind the offer; used for the response call and for the detail page after
		/// acceptance.
		/// </summary>
		GenericOrder GOrder;

		public NotificationGenericOrderOfferPage(Position targetPosition, GenericOrder order, PageTerminationMethod terminationMethod) :
			base(targetPosition, new Position(0.0, 0.0), order.Id, Translation.GetText(Trx.Delivery_DeliveryRequest), terminationMethod)
		{
			GOrder = order;

			GreenButton.Text = "  " + Translation.GetText(Trx.General_Accept) + "  ";
			RedButton.Text = "  " + Translation.GetText(Trx.General_Decline) + "  ";
		}

		public override void GreenClicked(object obj)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await BaseApp.BlockInterface();

				// Not awaited, so the click handler returns while the response is pending.
				OtherExtensions.DoNotAwait(Task.Run(async () =>
				{
					var respOK = await GOrder.RespondToOfferAndWait(1);

					// The result is handled on the main thread because unblocking, closing and
					// alerts all touch the UI.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await BaseApp.UnblockInterface();

						if (respOK)
						{
							// The offer page is closed before the detail page opens, so the detail
							// replaces it.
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
				await BaseApp.BlockInterface();

				OtherExtensions.DoNotAwait(Task.Run(async () =>
				{
					// Same as the accept flow but passes 2, and on success it only closes the
					// page.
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
	}
}
