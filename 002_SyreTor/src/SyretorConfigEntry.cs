/*
 * SQLite row storing one configuration value, keyed uniquely by Key.
 */
using System;

namespace SyreTor
{
    public class SyretorConfigEntry
    {
        public SyretorConfigEntry ()
        {
        }

        [SQLite.PrimaryKey]
        public String Key { get; set;}

        public String Value { get; set;}
    }
}
