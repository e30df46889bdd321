/*
 * A signup step where a driver picks a vehicle size from buttons whose labels and pictures come
 * from SepticOrder by button index. The chosen index is stored in AccountInfo.AutoSize and read
 * back as the current value. Next moves on to the picture step only once that value is nonzero,
 * while Back returns to the service step.
 */
using Xamarin.Forms;

namespace ZendeTo
{
    public class DriverSignupSepticAutoSizePage : BaseRequestButtonListPage
    {
        public DriverSignupSepticAutoSizePage() : base(Trx.Signup_WhatAutoClass, "", 2)
        {
            MainLabelFontSize = 24;
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.GotoMainPage;
            DisplayComponents();
        }

        public override string GetImageName(int iBtn)
        {
            return SepticOrder.GetSizePicture(iBtn);
        }

        public override void NextClicked(object obj)
        {
            int iAutoClass = GetCurrentValue();

            // A value of 0 means no size has been picked yet, so the alert is fired without
            // awaiting and the page stays open.
            if (iAutoClass == 0)
            {
                OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Signup_WhatAutoClass));
                return;
            }

            ClosePage("DriverSignupDriverPicturePage");
        }

        public override void BackClicked(object obj)
        {
            ClosePage("DriverSignupServicePage");
        }

        public override int GetCurrentValue() => AccountInfo.AutoSize;

        public override void SetValue(int iBtn)
        {
            Logger.Log(LogLevel.Info, "Setting Auto Size to " + iBtn);
            AccountInfo.AutoSize = iBtn;
        }

        public override string GetButtonText(int iBtn)
        {
            return SepticOrder.GetSizeLabel(iBtn);
        }
    }
}
