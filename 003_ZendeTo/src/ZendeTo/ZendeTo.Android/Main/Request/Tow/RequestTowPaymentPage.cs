/*
 * Payment-method selection pages for order flows, built on a button-list page. The base class maps
 * 1-based button numbers to entries of PaymentMethod.GetQuaroTroMethods and back, with 0 meaning
 * no method is chosen. The tow and septic pages store the chosen method on the active order, or on
 * the order being modified, and move back or forward in the request flow. Next is refused until a
 * method is stored.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class BasePaymentSelectionPage : BaseRequestButtonListPage
	{
		public BasePaymentSelectionPage() : base(Trx.Payment_SelectPaymentMethod, "", 2, true)
		{
		}

		public override void BackClicked(object obj)
		{
			// Back and Next pass the same key to EventDebouncer.ShouldExecute, and the handler
			// returns early when it reports false.
			if (!EventDebouncer.ShouldExecute("BasePaymentSelectBackNext")) { return; }
			ClosePage();
		}

		public override void NextClicked(object obj)
		{
			if (!EventDebouncer.ShouldExecute("BasePaymentSelectBackNext")) { return; }
			// 0 is what GetPaymentMethodInt returns when no method is stored or none matches.
			if (GetCurrentValue() == 0)
			{
				DisplayErrorAlert(Trx.Payment_SelectPaymentMethod).DoNotAwait();
				return;
			}
		}

		public override string GetButtonBottomText(int iBtn)
		{
			// Orange Money buttons show no caption under their image; every other method shows its
			// Name.
			if (GetPaymentMethod(iBtn).paymentType == PaymentType.OrangeMoney)
			{
				return "";
			}
			return GetPaymentMethod(iBtn).Name;
		}

		public override string GetImageName(int iBtn)
		{
			return GetPaymentMethod(iBtn).GetPaymentImage();
		}

		public PaymentMethod GetPaymentMethod(int iBtn)
		{
			// Buttons are numbered from 1, so button 1 maps to list index 0; an iBtn of 0 or
			// beyond the list count falls outside the list.
			return (PaymentMethod)PaymentMethod.GetQuaroTroMethods()[iBtn - 1];
		}

		public int GetPaymentMethodInt(PaymentMethod method)
		{
			// A null method counts as no selection and gives 0.
			if (method == null)
			{
				return 0;
			}
			Logger.Log(LogLevel.Info, "Payment method is not null " + method.paymentType);
			int result = 0;
			// Methods match by paymentType rather than by reference, so a stored method finds its
			// button even when it is a different instance. For example, if the stored type is
			// third in the list, result is 2 at the match and 3 is returned.
			foreach (PaymentMethod m in PaymentMethod.GetQuaroTroMethods())
			{
				if (m.paymentType == method.paymentType)
				{
					Logger.Log(LogLevel.Info, "Selected Payment Button = " + (result+1));
					return result + 1;
				}
				result++;
			}
			return 0;
		}
	}

	public class RequestTowPaymentPage : BasePaymentSelectionPage
	{
		TowOrder activeTowOrder;

		public RequestTowPaymentPage()
		{
			// The order is chosen once, at construction: the modify entry while an existing order
			// is being changed, otherwise the new-order entry.
			activeTowOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;
			// activeTowOrder is assigned first, so any override that DisplayComponents calls
			// already sees the order.
			DisplayComponents();
		}

		public override void BackClicked(object obj)
		{
			if (!EventDebouncer.ShouldExecute("RequestTowPaymentBackNext")) { return; }
			// Back returns to the photo step only when a photo stream is attached; otherwise it
			// returns to the item description.
			if (activeTowOrder.ImageStream == null)
			{
				MainLink.GotoPage("RequestTowItemDescPage");
			}
			else
			{
				MainLink.GotoPage("RequestTowPhotoChoosePage");
			}
		}

		public override void NextClicked(object obj)
		{
			if (!EventDebouncer.ShouldExecute("RequestTowPaymentBackNext")) { return; }
			// The stored method is checked directly here, not through GetCurrentValue.
			if (activeTowOrder.paymentMethod == null)
			{
				DisplayErrorAlert(Trx.Payment_SelectPaymentMethod).DoNotAwait();
				return;
			}
			ClosePage("RequestTowConfirmPage");
		}

		public override int GetCurrentValue()
		{
			return GetPaymentMethodInt(activeTowOrder.paymentMethod);
		}

		public override void SetValue(int iBtn)
		{
			activeTowOrder.paymentMethod = GetPaymentMethod(iBtn);
		}

	}

	public class RequestSepticPaymentPage : BasePaymentSelectionPage
	{
		SepticOrder activeOrder;

		public RequestSepticPaymentPage()
		{
			// As on the tow page, edits go to the modify entry when an order is being changed.
			activeOrder = GenericOrder.ModifyingOrder ? SepticOrder.ActiveModifyOrderEntry : SepticOrder.ActiveOrderEntry;
			DisplayComponents();
		}

		public override void BackClicked(object obj)
		{
			if (!EventDebouncer.ShouldExecute("RequestSepticPaymentBackNext")) { return; }
			MainLink.GotoPage("RequestSepticPictureSizePage");
		}

		public override void NextClicked(object obj)
		{
			if (!EventDebouncer.ShouldExecute("RequestSepticPaymentBackNext")) { return; }
			if (activeOrder.paymentMethod == null)
			{
				DisplayErrorAlert(Trx.Payment_SelectPaymentMethod).DoNotAwait();
				return;
			}
			ClosePage("RequestSepticConfirmPage");
		}

		public override int GetCurrentValue()
		{
			return GetPaymentMethodInt(activeOrder.paymentMethod);
		}

		public override void SetValue(int iBtn)
		{
			activeOrder.paymentMethod = GetPaymentMethod(iBtn);
		}
	}
}
