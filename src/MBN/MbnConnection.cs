/*
 * Plain data holders for the MBN code: a mutable data-plan record, and an immutable
 * connection-profile struct whose get-only properties can be set only through its constructor.
 */
using MbnApi;
using System;

namespace RenbeLia.MBN
{
    public class DataPlanSetting
    {
        public UInt32 DataPlaninMB;
        public string NextBillingCycle;
    }
    public struct CONNECTION_PROFILES
    {
        public string name { get; }
        public string description { get; }
        public bool isdefault { get; }
        public string type { get; }
        public string apn { get; }
        public string username { get; }
        public string auth { get; }        
        public PROFILE_PURPOSE purpose { get; }
        public string iccid { get; }
        public CONNECTION_PROFILES(
            string _name, 
            string _description,
            bool _isdefault, 
            string _type, 
            string _apn, 
            string _username, 
            string _auth, 
            PROFILE_PURPOSE _purpose,
            string _iccid)
        {
            name = _name;
            description = _description;
            isdefault = _isdefault;
            type = _type;
            apn = _apn;
            username = _username;
            auth = _auth;            
            purpose = _purpose;
            iccid = _iccid;
        }
        /// <summary>
        /// Formats only the name, default flag, type and APN, so username, auth, purpose and iccid
        /// never appear in the text; a default profile yields "Name:x Default: True Type:y APN:z".
        /// </summary>
        public override string ToString()
        {
            return String.Format("Name:{0} Default: {1} Type:{2} APN:{3}", name, isdefault, type, apn);
        }
    }
}
