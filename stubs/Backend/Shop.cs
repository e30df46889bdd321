// Stand-in for the PHP backend's shop catalogue functions: a group's sub-groups and items two levels down (the shop page
// shows a group's children as headers and their children as tiles), and the items an order names that the app lacks.

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static partial class Api
    {
        // The groups and items two levels below a group, parents before their children.
        static void SubItems(JObject r, Store store, int id)
        {
            var children = store.Groups.Where(g => g.Parent == id).ToList();
            var parents = children.Select(g => g.Id).Append(id).ToList();
            r["groups"] = new JArray(children.Concat(store.Groups.Where(g => parents.Contains(g.Parent) && g.Parent != id)).Select(GroupJson));
            r["items"] = new JArray(store.Items.Where(i => parents.Contains(i.Group)).Select(ItemJson));
        }

        // &id=<group> -> root, groups, items
        public static JObject GetSubItems(Call c)
        {
            int id = c.Int("id");
            JObject r = Reply(200);
            r["root"] = id;
            SubItems(r, c.Store, id);
            return r;
        }

        // &idList=<id,id,...> -> the items and the groups above them, top down
        public static JObject GetItemsFromList(Call c)
        {
            var ids = c.Str("idList").Split(',').Select(s => int.TryParse(s, out int v) ? v : -1).ToList();
            var items = c.Store.Items.Where(i => ids.Contains(i.Id)).ToList();
            Group Find(int id) => c.Store.Groups.FirstOrDefault(g => g.Id == id);
            int Depth(Group g) => g == null ? 0 : 1 + Depth(Find(g.Parent));
            var groups = new List<Group>();
            foreach (Item i in items)
                for (Group g = Find(i.Group); g != null; g = Find(g.Parent))
                    if (!groups.Contains(g))
                        groups.Add(g);
            JObject r = Reply(200);
            r["groups"] = new JArray(groups.OrderBy(Depth).Select(GroupJson));
            r["items"] = new JArray(items.Select(ItemJson));
            return r;
        }
    }
}
