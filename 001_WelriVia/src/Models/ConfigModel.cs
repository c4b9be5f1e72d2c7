/*
 * SQLite row holding a last-updated time; its primary key LocalID is not auto-assigned.
 */
using System;

namespace WelriVia.Models
{
    public class ConfigModel
    {
        [SQLite.PrimaryKey]
        public int LocalID { get; set; }

        public DateTime LastUpdatedDate { get; set; }
    }
}
