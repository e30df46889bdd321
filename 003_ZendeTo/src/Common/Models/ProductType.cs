namespace ZendeTo
{
    /// <summary>Values of Product.Type (the "type" of a topup product).</summary>
    public static class ProductType
    {
        public const int AirtimePIN = 2;
    }

    /// <summary>Values of Product.Category (the "category" of a topup product).</summary>
    public static class ProductCategory
    {
        public const int Airtime = 1;
        public const int InternationalRecharge = 2;
    }
}
