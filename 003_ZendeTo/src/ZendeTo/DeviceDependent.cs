/*
 * Scales layout sizes from the 375 by 667 design to the current screen and gives the insets and
 * colours that differ by platform. Screen size and device type come from the IAppVersion
 * dependency, which is fetched once and cached.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Sizes scaled from the device's screen (IAppVersion) against the 375 x 667 layout the pages were drawn for,
    /// and the margins and colours that differ between Android and iOS.
    /// </summary>
    public static class DeviceDependent
    {
        const double DesignWidth = 375;
        const double DesignHeight = 667;

        static IAppVersion appVersion;
        /// <summary>
        /// The dependency is resolved on first use and then reused for every later call.
        /// </summary>
        static IAppVersion AppVersion
        {
            get
            {
                if (appVersion == null)
                    appVersion = DependencyService.Get<IAppVersion>();
                return appVersion;
            }
        }

        public static double deviceWidth()
        {
            return AppVersion.DeviceWidth;
        }

        static double deviceHeight()
        {
            return AppVersion.DeviceHeight;
        }

        public static bool IsAndroid()
        {
            return AppVersion.GetDeviceType == DeviceType.OtherAndroid;
        }

        public static double proportionalWidth(double width)
        {
            // The result is a linear scale rounded to one decimal; e.g. 100 on a 414-wide screen
            // gives 100 * 414 / 375 = 110.4.
            return Math.Round(width * deviceWidth() / DesignWidth, 1);
        }

        public static double proportionalHeight(double height)
        {
            return Math.Round(height * deviceHeight() / DesignHeight, 1);
        }

        public static double FontSize(double size)
        {
            // The smaller of the two ratios is used, so text fits in both directions. E.g. on 414
            // by 896 the ratio is min(1.104, 1.343) = 1.104, so 15 becomes 16.6.
            return Math.Round(size * Math.Min(deviceWidth() / DesignWidth, deviceHeight() / DesignHeight), 1);
        }

        /// <summary>The side inset of a centred block: the design inset, less on narrow screens.</summary>
        public static double SideInset(double inset)
        {
            // The inset never exceeds the design value: on a 320-wide screen 20 becomes 17.1,
            // while on a 414-wide screen it stays 20.
            return Math.Min(inset, proportionalWidth(inset));
        }

        public static double BottomBtnHeight()
        {
            return proportionalHeight(50);
        }

        public static double TopMargin
        {
            get
            {
                switch (AppVersion.GetDeviceType)
                {
                    // iPhoneX devices get a 44 point top inset, other iPhones 20, and every other
                    // device type 0.
                    case DeviceType.iPhoneX:
                        return 44;
                    case DeviceType.OtherIPhone:
                        return 20;
                    default:
                        return 0;
                }
            }
        }

        public static double BottomMargin
        {
            get
            {
                return AppVersion.GetDeviceType == DeviceType.iPhoneX ? 34 : 0;
            }
        }

        public static Color TableBackgroundColor
        {
            get
            {
                return IsAndroid() ? Color.FromRgb(245, 245, 245) : Color.Transparent;
            }
        }
    }
}
