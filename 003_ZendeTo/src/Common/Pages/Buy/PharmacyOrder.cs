/*
 * An image order typed OrderType.Pharmacy, labelled with the translated pharmacy order text.
 */
namespace ZendeTo
{
    public class PharmacyOrder : ImageOrder
    {
        public PharmacyOrder() : base()
        {
            type = OrderType.Pharmacy;
        }

        public override string TypeLabel()
        {
            return Translation.GetText(Trx.Pharmacy_PharmacyOrder);
        }
    }
}
