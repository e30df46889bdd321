/*
 * Driver is a User with a shared placeholder of id 0, named with the translated "All" text for
 * filter lists. Its ToString labels real drivers with their size name.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class Driver : User
    {
        static Driver _allDriver;
        /// <summary>
        /// Created on first access, then the same instance is returned on every later read.
        /// </summary>
        public static Driver AllFilterDriver
        {
            get
            {
                if (_allDriver == null)
                {
                    _allDriver = new Driver(0);
                    _allDriver.FirstName = Translation.GetText(Trx.General_All);
                }
                return _allDriver;
            }
        }
        public Driver(int id)
        {
            Id = id;
        }

        public Driver(JsonObj json) : base(json)
        {

        }
        public override string ToString()
        {
            // Id 0 marks the placeholder, which is shown by name only, with no size.
            if (Id == 0)
            {
                return Name;
            }
            return Name + " (" + DeliveryOrder.GetSizeName(AutoSize) + ")";
        }
    }
}
