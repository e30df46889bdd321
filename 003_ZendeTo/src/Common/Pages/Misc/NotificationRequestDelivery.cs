/*
 * Shows a delivery request as a map notification for an order, passing (0, 0) as the base page's
 * second position. The green View button opens DriverOrdersPage for the order before the base
 * click handling runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class NotificationRequestDelivery : BaseMapNotificationPage
	{
        public NotificationRequestDelivery(Position targetPosition, long orderId, PageTerminationMethod terminationMethod) : base(targetPosition, new Position(0, 0), orderId, Translation.GetText(Trx.Delivery_DeliveryRequest), terminationMethod)
        {
            GreenButton.Text = "  " + Translation.GetText(Trx.General_View) + "  ";
            RedButton.Text = "  " + Translation.GetText(Trx.General_OK) + "  ";
        }

        public override void GreenClicked(object obj)
        {
            MainLink.GotoPage("DriverOrdersPage", OrderId+"");
            base.GreenClicked(obj);
        }
	}
}
