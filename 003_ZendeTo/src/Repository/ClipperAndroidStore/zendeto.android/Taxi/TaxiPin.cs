/*
 * A map pin that carries a taxi's id, image id, rating and animation data; PinSelectEventArgs
 * carries a taxi id and whether it was selected.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ZendeTo
{
	public class TaxiPin : Pin
	{
		public long TaxiId { get; set; }
		public long TaxiImageId { get; set; }
        public Position NewPosition { get; set; } = new Position(0, 0);
        public int nAnimationStep;
		public float Rating { get; set; }
		
	}
	
	public class PinSelectEventArgs : EventArgs
    {
        public long TaxiId;
        public bool Selected;
    }

}
