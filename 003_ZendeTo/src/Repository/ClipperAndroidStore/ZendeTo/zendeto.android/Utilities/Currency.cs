/*
 * Formats a double as a currency string using shared static settings for currency code, decimal
 * places, symbol position and spacing.
 */
using System;

namespace ZendeTo
{
	public static class CurrencyExtension
	{
		public static string DefaultCurrency = "USD"; // Default currency.
		public static int DecimalDigits = 2; // No. of Decimal Digits to Apply.
		public static CurrencySymbolPosition SymbolPosition = CurrencySymbolPosition.Start;
		public static bool FormatWithSpace = true;

		public static string FormatAmount(this double amount, CurrencySymbolPosition pos = CurrencySymbolPosition.Default)
		{
			if (pos == CurrencySymbolPosition.Default)
				pos = SymbolPosition;
			
			var currencySymbol = DefaultCurrency;
			// Only USD is mapped to a symbol; any other code is printed as the code itself.
			if (DefaultCurrency == "USD")
				currencySymbol = "$";
			
			// With the defaults, 12.5 gives "$ 12.50" through format "F2"; an End position gives
			// "12.50 $".
			if (pos == CurrencySymbolPosition.Start)
				return currencySymbol + (FormatWithSpace ? " " : "") + amount.ToString("F" + DecimalDigits);

			return amount.ToString("F" + DecimalDigits) + (FormatWithSpace ? " " : "") + currencySymbol;
		}
	}
}
