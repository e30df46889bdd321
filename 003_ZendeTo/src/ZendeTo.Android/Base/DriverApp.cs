/*
 * Configures the shared app as AppTypes.Driver with backend identifiers and url, a default country
 * code, CFA currency formatting and signature-with-username authentication. The tile groups are
 * replaced by two groups, driver tiles first and then admin tiles. StartApp(false) is called last,
 * after every setting.
 */
using Xamarin.Forms;
using ZendeTo;

namespace ZendeTo
{
    public class DriverApp : ZendeTo.BaseApp
    {
        public DriverApp() : base(AppTypes.Driver)
        {
            BaseApp.AppCenterAppIdIos = "<APPCENTER_APP_ID_IOS>";
            BaseApp.AppCenterAppIdAndroid = "<APPCENTER_APP_ID_ANDROID>";
            BaseApp.BackendUrl = "https://www.backend.example/";

            // Currency is set in three places (account, default currency and formatting), with
            // zero decimal digits and the symbol placed as PostfixWithSpace.
            PhoneNumber.DefaultCountryCode = "221";
            AccountInfo.currency = "CFA";
            CurrencyExtension.DefaultCurrency = "CFA";
            CurrencyExtension.DecimalDigits = 0;
            CurrencyExtension.SymbolPosition = CurrencySymbolPosition.PostfixWithSpace;
            APICall.AuthMethod = APIAuthMethod.SignatureUsername;

            BaseApp.LaunchPageIcon = "ezlifeblue512.png";

            // Cleared so that only the two groups added below remain.
            BaseApp.TileGroups.Clear();

            TileGroup tg = new TileGroup(Trx.General_Driver);
            tg.Tiles.Add(Tile.GetTile(101));
            tg.Tiles.Add(Tile.GetTile(102));
            tg.Tiles.Add(Tile.GetTile(103));
            tg.Tiles.Add(Tile.GetTile(104));
            tg.Tiles.Add(Tile.GetTile(105));
            tg.Tiles.Add(Tile.GetTile(106));
            tg.Tiles.Add(Tile.GetTile(107));
            tg.Tiles.Add(Tile.GetTile(108));
            tg.Tiles.Add(Tile.GetTile(301));
            BaseApp.TileGroups.Add(tg);

            TileGroup t1 = new TileGroup(Trx.Menu_Admin);
            t1.Tiles.Add(Tile.GetTile(201));
            t1.Tiles.Add(Tile.GetTile(202));
            t1.Tiles.Add(Tile.GetTile(203));
            t1.Tiles.Add(Tile.GetTile(204));
            t1.Tiles.Add(Tile.GetTile(205));
            t1.Tiles.Add(Tile.GetTile(206));
            t1.Tiles.Add(Tile.GetTile(207));
            t1.Tiles.Add(Tile.GetTile(208));
            BaseApp.TileGroups.Add(t1);

            StartApp(false);
        }
    }
}
