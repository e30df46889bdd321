/*
 * Lists the delivery size categories 1 through DeliveryOrder.NUM_OF_SIZE_CHOICES in a
 * Xamarin.Forms Picker. Each item's ToString returns the localized name from
 * DeliveryOrder.GetSizeName, and the picker uses that as the item text.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class DeliveryAutoTypePicker : Picker
    {
        List<DeliveryAutoType> OTs = new List<DeliveryAutoType>();
        public DeliveryAutoTypePicker() : base()
        {
            for (int i = 1; i <= DeliveryOrder.NUM_OF_SIZE_CHOICES ;i++)
            {
                OTs.Add(new DeliveryAutoType(i));
            }
            ItemsSource = OTs;
        }
        /// <summary>
        /// Selects the item whose Size matches; if nothing matches, SelectedItem stays as it was.
        /// </summary>
        public void SetSelectedItem(int size)
        {
            foreach(DeliveryAutoType at in OTs)
            {
                if(at.Size == size)
                {
                    SelectedItem = at;
                }
            }
        }
    }

    public class DeliveryAutoType
    {
        public int Size;

        public DeliveryAutoType(int size)
        {
            Size = size;
        }

        public static string ToString(int size)
        {
            return DeliveryOrder.GetSizeName(size);
        }

        public override string ToString()
        {
            return ToString(Size);
        }
    }
}
