/*
 * Marks new orders as OrderType.Taxi and labels them with the translated taxi menu text; two
 * static fields hold an order being entered and one being modified.
 */
namespace ZendeTo
{
    public class TaxiOrder : GenericOrder
    {
        public static TaxiOrder ActiveOrderEntry = new TaxiOrder();
        public static TaxiOrder ActiveModifyOrderEntry = null;
        public Location PickupLocation = null;
        public RideType rideType = RideType.None;

        public TaxiOrder() : base()
        {
            type = OrderType.Taxi;
        }

        public override string TypeLabel()
        {
            return Translation.GetText(Trx.Menu_Taxi);
        }
    }
}
