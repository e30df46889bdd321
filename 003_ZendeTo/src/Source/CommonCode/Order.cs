/*
 * Represents a shopping order as a list of cart items on top of GenericOrder. The order total is
 * the sum of quantity times price. Submission adds an item count and indexed id and quantity pairs
 * to the parameters the base class sends. UpdateOrder rebuilds the items from server JSON,
 * creating placeholder store items for ids not found in the catalogue and recording those ids in
 * missingItems.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendeTo
{
    public class Order : GenericOrder
    {
        public List<CartItem> Items = new List<CartItem>();
        public double Total
        {

            get
            {
                double total = 0;

                foreach (CartItem item in Items)
                {
                    // Entries with no store item add nothing; e.g. 2 × 3.5 plus 1 × 4 gives 11.
                    if (item.item != null)
                        total = total + item.quantity * item.item.price;
                }
                return total;
            }
        }

        public Order() : base()
        {
            type = OrderType.Shopping;
        }
        public Order(DateTime time, List<CartItem> items, Location loc)
            : base()
        {
            type = OrderType.Shopping;
            this.Items.AddRange(items);
            OrderDate = time;
            Loc = loc;
        }

        public Order(int id, DateTime time, Location loc)
            : base()
        {
            type = OrderType.Shopping;
            Id = id;

            OrderDate = time;

            Loc = loc;
        }

        static public Order AddOrder(DateTime time, List<CartItem> items, Location loc)
        {
            Order order = new Order(time, items, loc);
            // The new order is registered in All before being returned.
            All.Add(order);
            return order;
        }


        public override async Task<bool> SubmitOrderAsync(string additionalParams = "")
        {
            // Two items give "&nItems=2&id0=17&qty0=1&id1=42&qty1=3". The indices run from 0 to
            // nItems−1.
            String items = "&nItems=" + Items.Count;
            int i = 0;
            foreach (CartItem item in Items)
            {
                items += "&id" + i + "=" + item.item.Id + "&qty" + i + "=" + item.quantity;
                i++;
            }
            return await base.SubmitOrderAsync(additionalParams + items);
        }

        public override void UpdateOrder(JsonObj order)
        {
            // The base fields are updated first, then the item list is rebuilt from scratch rather
            // than merged with the existing items.
            base.UpdateOrder(order);
            System.Collections.ArrayList items = order.getArray("items");
            List<CartItem> newItems = new List<CartItem>();
            foreach (JsonObj itemJson in items)
            {
                int id = itemJson.getInt("id", 0);
                StoreItem item = StoreGroup.GetItem(id, null);
                // An unknown id gets a placeholder StoreItem added to UngroupedItems, and its id
                // is queued in missingItems. A missing "id" reads as 0.
                if (item == null)
                {
                    item = new StoreItem(id);
                    StoreGroup.UngroupedItems.Add(item);
                    missingItems.Add((long)id);
                    System.Console.WriteLine("Not existing store item " + itemJson.getInt("id", 0));

                }
                CartItem cartItem = new CartItem(item, itemJson.getInt("qty", 0));
                newItems.Add(cartItem);
            }
            // The new list is swapped in only after all entries are built, so Items never holds a
            // partial list.
            Items = newItems;

        }

        override public string TypeLabel()
        {
            return Translation.GetText(Trx.Store_StoreOrder);
        }
    }
}
