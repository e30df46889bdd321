/*
 * Configures the shared base app for this build, then starts it. The constructor sets static
 * values on BaseApp and other shared types: service identifiers and backend address, phone and
 * currency formatting, and the API authentication mode. It then rebuilds the home tile groups.
 * Because every setting is static and global, all of it must be in place before StartApp runs at
 * the end.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZendeTo;

namespace soldeRo
{
    public class App : ZendeTo.BaseApp
    {
        public App() : base(AppTypes.Biz)
        {
            BaseApp.AppCenterAppIdIos = "<APPCENTER_APP_ID_IOS>";
            BaseApp.AppCenterAppIdAndroid = "<APPCENTER_APP_ID_ANDROID>";
            BaseApp.BackendUrl = "https://www.backend.example/";

            PhoneNumber.DefaultCountryCode = "221";
            AccountInfo.currency = "CFA";
            CurrencyExtension.DefaultCurrency = "CFA";
            CurrencyExtension.DecimalDigits = 0;
            CurrencyExtension.SymbolPosition = CurrencySymbolPosition.PostfixWithSpace;
            APICall.AuthMethod = APIAuthMethod.SignatureUsername;

            BaseApp.LaunchPageIcon = "ezlifeblue512.png";

            // Clearing first drops any groups already held, so only the two groups built below
            // appear, in the order added.
            BaseApp.TileGroups.Clear();

            TileGroup tg = new TileGroup(Trx.transfer);
            tg.Tiles.Add(Tile.GetTile(1, true, false));
            tg.Tiles.Add(Tile.GetTile(2));
            tg.Tiles.Add(Tile.GetTile(3));
            tg.Tiles.Add(Tile.GetTile(4));
            tg.Tiles.Add(Tile.GetTile(21));
            tg.Tiles.Add(Tile.GetTile(5));
            tg.Tiles.Add(Tile.GetTile(6));
            tg.Tiles.Add(Tile.GetTile(7));
            tg.Tiles.Add(Tile.GetTile(8));
            tg.Tiles.Add(Tile.GetTile(9));
            tg.Tiles.Add(Tile.GetTile(10));
            tg.Tiles.Add(Tile.GetTile(11));
            tg.Tiles.Add(Tile.GetTile(24));

            tg.Tiles.Add(Tile.GetTile(14, true, false));
            BaseApp.TileGroups.Add(tg);

            TileGroup t1 = new TileGroup(Trx.cash_in);
            t1.Tiles.Add(Tile.GetTile(15, true, false));
            t1.Tiles.Add(Tile.GetTile(16, true, false));
            t1.Tiles.Add(Tile.GetTile(19, true, false));
            BaseApp.TileGroups.Add(t1);

            // This call comes last so that startup sees every setting made above.
            StartApp(false);            
        }
    }
}
