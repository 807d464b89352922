/*
 * Describes a SQLite row that ties a document key to a type and primary-key value, keyed by ID.
 */
using System;

namespace SyreTor
{
    public class KeyStore
    {
        public KeyStore ()
        {
        }

        public override string ToString( )
        {
            return string.Format("[KeyStore: ID={0}, DocumentKey={1}, Type={2}, PrimaryKeyValue={3}]", ID, DocumentKey, Type, PrimaryKeyValue );
        }

        [SQLite.PrimaryKey]
        public string ID { get; set; }

        /// <summary>
        /// Indexed, so queries filtering on it can use an index.
        /// </summary>
        [SQLite.Indexed]
        public string DocumentKey { get; set; }

        public string Type { get; set; }

        public string PrimaryKeyValue { get; set; }

    }
}
