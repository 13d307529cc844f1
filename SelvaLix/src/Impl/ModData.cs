/*
 * Holds per-module name, status, install code and check time for data contract serialization, plus
 * a plain record of an ID, serial and online result.
 */
using System;
using System.Runtime.Serialization;

namespace SelvaLix.Impl
{
    [System.Runtime.Serialization.DataContract()]
    public class ModData
    {
        [DataMember()]
        internal String Name;

        [DataMember()]
        internal int Status;

        [DataMember()]
        internal String Instcode;

        [DataMember()]
        internal DateTime LastChecked;

        /// <summary>
        /// Serial has no DataMember attribute, so data contract serialization skips it.
        /// </summary>
        internal String Serial;

    }


    public class LastOnlineResult
    {
        public string ID { get; set; }
        public string Serial { get; set; }
        public int OnlineResult { get; set; }
    }
}
