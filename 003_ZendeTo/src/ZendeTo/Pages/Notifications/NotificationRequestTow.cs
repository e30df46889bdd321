/*
 * Shows a tow request notification on the base map page, with an empty second position, the order
 * id and a translated title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
namespace ZendeTo
{
    public class NotificationRequestTow : BaseMapNotificationPage
    {
        public NotificationRequestTow(Position targetPosition, int orderId, PageTerminationMethod terminationMethod) : base(targetPosition, new Position(), orderId, Translation.GetText(Trx.Tow_TowRequest), terminationMethod)
        {
        }
    }
}
