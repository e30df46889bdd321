/*
 * Holds one displayable category entry with an image number, name, description, id and type, plus
 * a list of child entries of the same class, so entries can nest into a tree.
 */
using System;
using System.Collections.Generic;

namespace ZendeTo
{
    public class CategoryDisplayPageItem
    {
        public int image;
        public string name = "";
        public string description = "";
        public int Id;
        /// <summary>
        /// Defaults to 1, but the only constructor always overwrites it with its typ argument.
        /// </summary>
        public int Type = 1;
        public List<CategoryDisplayPageItem> Items = new List<CategoryDisplayPageItem>();
        public bool ItemsRetrieved = false;
        public CategoryDisplayPageItem(string nam, int img, string desc, int id, int typ)
        {
            image = img;
            name = nam;
            description = desc;
            Id = id;
            Type = typ;
        }

    }
}
