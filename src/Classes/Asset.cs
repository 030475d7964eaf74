/*
 * Plain property bags with no logic: Asset holds nullable ids, a type and name, a creation time, a
 * deletion flag, a uuid and raw bytes, while GlobalPosition holds integer coordinates and a flag.
 */
using System;

namespace DRAVEZA.Classes
{
    public class Asset
    {
        public Asset()
        {
        }

        /// <summary>
        /// Nullable ids stay null until assigned instead of defaulting to zero.
        /// </summary>
        public Nullable<int> idx { set; get; }
        public Nullable<int> author_id { get; set; }
        public Nullable<int> parent_id { get; set; }
        public Nullable<int> asset_id { get; set; }
        public string type { set; get; }
        public string name { set; get; }
        public Nullable<System.DateTime> create_dt { set; get; }
        public Nullable<bool> deleted_flag { set; get; }
        public string uuid { set; get; }
        public byte[] data { get; set; }
    }

    public class GlobalPosition
    {
        public int x { set; get; }
        public int y { set; get; }
        public bool parentWasOldGroup { set; get; }
    }

}
