/*
 * Keeps one shared list of per-tile flags, which UpdateTileStatus rebuilds from scratch out of a
 * parsed JSON array.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZendeTo
{
    /// <summary>
    /// The backend's word on each tile (GetAppInitView's TileStatus): enabled, hidden.
    /// </summary>
    public class TileStatusType
    {
        public static List<TileStatusType> AllTileStatus = new List<TileStatusType>();

        public int Id;
        public bool Enabled = true;
        public bool Hidden = false;

        public static void UpdateTileStatus(ArrayList list)
        {
            // Clearing first means tiles missing from the new list lose their entries. Missing
            // keys fall back to id 0, enabled and not hidden.
            AllTileStatus.Clear();
            foreach (JsonObj json in list)
            {
                AllTileStatus.Add(new TileStatusType
                {
                    Id = json.getInt("id", 0),
                    Enabled = json.getBoolean("enabled", true),
                    Hidden = json.getBoolean("hidden", false)
                });
            }
        }
    }
}
