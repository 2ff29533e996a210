/*
 * One payment type: an integer key with a name. ToString gives "key:name", the reverse of the
 * "name|key" form the settings store.
 */
using System;

namespace Brarovo.Integration.JDE.Settings
{
    [Serializable]
    public class TenderTypeInfo
    {
        public TenderTypeInfo()
        {
        }

        public TenderTypeInfo(Int32 key, String name)
        {
            Key = key;
            Name = name;
        }

        public int Key { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return String.Format("{0}:{1}",Key,Name);
        }
    }
}
