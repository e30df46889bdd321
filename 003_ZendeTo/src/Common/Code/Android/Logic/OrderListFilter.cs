/*
 * Holds the criteria for filtering an order list: phone, status, order type, order number, driver,
 * and a date range that starts at the page's full bounds.
 */
using System;

namespace ZendeTo
{
    public class OrderListFilter
    {
        public bool Changed;
        public string Phone;
        public OrderStatus Status;
        public OrderType orderType;
        public long OrderNumber { get; set; }
        public Driver driver = Driver.AllFilterDriver;
        public DateTime MinDate = BaseOrderListPage.MinOrderDate;
        public DateTime MaxDate = BaseOrderListPage.MaxOrderDate;

        public OrderListFilter()
        {
        }
    }
}
