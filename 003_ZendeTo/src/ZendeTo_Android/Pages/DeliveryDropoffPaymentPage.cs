/*
 * When payment has been collected, Next opens the drop-off notes page modally without awaiting it.
 * Otherwise the base payment-confirmation step runs.
 */
using Xamarin.Forms;
using ZendeTo;


namespace ZendeTo
{
	public class DeliveryDropoffPaymentPage: ConfirmPaymentCollectionPage
    {
        public DeliveryDropoffPaymentPage():base()
        {
        }

        public override void NextClicked(object obj)
        {
            if (PaymentCollected)
            {
                BaseApp.ShowModalPage(new DeliveryDropoffNotesPage()).DoNotAwait();
            }
            else
            {
                base.NextClicked(obj);

            }
        }
    }
}
