/*
 * Plain holder grouping the mapping details for one type: its bucket definition, regex, table
 * name, primary-key name and property, plus a delete-by-key string.
 */
using System.Text.RegularExpressions;
using System;
using System.Reflection;
using SyreTor.Protocol;
using SyreTor.Protocol.Protocol02;

namespace SyreTor
{
    public class ObjectDefinition
    {
        public ObjectDefinition ()
            {
            }

        public BucketDefinition BucketDef {get; set;}

        public Regex RegEx {get; set;}

        public Type Type {get; set;}

        public string TableName {get; set;}

        public string PrimaryKey {get; set;}

        public PropertyInfo PrimaryKeyPropInfo {get; set;}

        public string DeleteByPK {get; set;}
    }
}
