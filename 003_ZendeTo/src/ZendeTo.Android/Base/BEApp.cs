/*
 * Configures the shared app as AppTypes.BE with backend identifiers and url,
 * signature-with-username authentication and a launch icon. It then replaces the tile groups with
 * one group of two tiles and calls StartApp(false) last.
 */
using Xamarin.Forms;
using ZendeTo;

namespace ZendeTo
{
    public class BEApp : ZendeTo.BaseApp
    {
        public BEApp() : base(AppTypes.BE)
        {
            BaseApp.AppCenterAppIdIos = "<APPCENTER_APP_ID_IOS>";
            BaseApp.AppCenterAppIdAndroid = "<APPCENTER_APP_ID_ANDROID>";
            BaseApp.BackendUrl = "https://www.backend.example/";

            APICall.AuthMethod = APIAuthMethod.SignatureUsername;

            BaseApp.LaunchPageIcon = "ezlifeblue512.png";

            BaseApp.TileGroups.Clear();

            TileGroup tg = new TileGroup(Trx.BE_Aircrafts);
            tg.Tiles.Add(Tile.GetTile(10001));
            tg.Tiles.Add(Tile.GetTile(10002));
            BaseApp.TileGroups.Add(tg);

            StartApp(false);
        }
    }
}
