/*
 * Signup step where the driver picks an auto class from a list of buttons; the choice is stored in
 * AccountInfo.AutoSize, and Next will not advance while that value is zero.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class DriverSignupAutoClassPage : BaseRequestButtonListPage
	{
		public DriverSignupAutoClassPage () : base(Trx.Signup_WhatAutoClass, "", 3, false)
		{
			menuType = MenuType.None;
			TerminationMethod = PageTerminationMethod.GotoMainPage;
			DisplayComponents ();
		}

		public override string GetImageName (int iBtn)
		{
			return DeliveryOrder.GetImageName (iBtn);
		}

		public override void NextClicked (object obj)
		{
			int iSelected = GetCurrentValue ();

			// Zero means no class has been chosen yet, so the page shows an error and stays open.
			if (iSelected == 0) {
				DisplayErrorAlert (Trx.Signup_WhatAutoClass).DoNotAwait ();
				return;
			}

			ClosePage ("DriverSignupDriverPicturePage");
		}

		public override void BackClicked (object obj)
		{
			ClosePage ("DriverSignupServicePage");
		}

		public override int GetCurrentValue ()
		{
			return AccountInfo.AutoSize;
		}

		public override void SetValue (int iBtn)
		{
			Logger.Log (LogLevel.Info, "Setting Auto Size to " + iBtn);
			AccountInfo.AutoSize = iBtn;
		}
	}
}
