/*
 * Sets up the base driver view for taxi work, passing the private and ride-share call types and
 * texts.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class TaxiDriverViewPage : BaseDriverViewPage
	{
		public TaxiDriverViewPage() : base(4, (int)CallType.Taxi_Private, (int)CallType.Taxi_RideShare, Trx.Taxi_Private, Trx.Taxi_RideShare)
		{
		}
	}
}
