/*
 * Shows a septic request notification on the base map page, with an empty second position, the
 * order id and a translated title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
namespace ZendeTo
{
    public class NotificationRequestSeptic : BaseMapNotificationPage
    {
        public NotificationRequestSeptic(Position targetPosition, int orderId, PageTerminationMethod terminationMethod) : base(targetPosition, new Position(), orderId, Translation.GetText(Trx.Order_SepticRequest), terminationMethod)
        {
        }
    }
}
