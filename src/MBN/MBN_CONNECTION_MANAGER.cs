/*
 * Manages the Windows mobile broadband (MBN) connection profiles for one adapter: it reads the
 * profiles stored for the SIM in that adapter, picks one to use, creates, updates or deletes
 * profiles as XML, and connects or disconnects. refresh_xml_profiles parses each stored profile's
 * XML into _PROFILEs, keeps only those whose SimIccID matches the SIM, and copies the chosen one
 * into the prof* fields and connection_profile. update_adaptor then confirms the adapter has an
 * MBN connection and starts a WinRT profile search; it blocks on _flag_get_profiles until the
 * _GetNetworkProfiles callback stores the profile whose adapter and name match into _profile_obj.
 * Because that match uses connection_profile, the refresh has to run before the lookup for the
 * lookup to see the current choice. Roaming and auto-connect states are read straight from the
 * registry.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Windows.Networking.Connectivity;
using Windows.Foundation.Collections;
using Windows.Foundation;
using NLog;
using Microsoft.Win32;
using System.Security;

namespace RenbeLia.MBN
{
    /// <summary>
    /// One instance serves one adapter, named by the interface ID given to the constructor. The
    /// fields hold the result of the last refresh and lookup, and each later refresh replaces them.
    /// </summary>
    public class MBN_CONNECTION_MANAGER
    {
        /// <summary>
        /// Prefix for profiles this class creates. ProfileUpdate names such a profile prefix + "##"
        /// + SIM ICCID, so ICCID 123 gives CUSTOM_PROFILE_NAME##123. The constructor deletes every
        /// stored profile whose name starts with it.
        /// </summary>
        public const string CUSTOM_PROFILE_NAME = "Solberex_Custom_Profile";

        /// <summary>
        /// One NLog logger, named after this class and shared by all instances.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Element names in the MBN profile XML. refresh_xml_profiles looks up profile fields by
        /// these names.
        /// </summary>
        protected const string XML_NAME = "Name";
        protected const string XML_DESCRIPTION = "Description";
        protected const string XML_IS_DEFAULT = "IsDefault";
        protected const string XML_CREATION_TYPE = "ProfileCreationType";
        protected const string XML_SUB_ID = "SubscriberID";
        protected const string XML_SIM_ICC_ID = "SimIccID";
        protected const string XML_HOME_PROVIDER_NAME = "HomeProviderName";
        protected const string XML_CONNECTION_MODE = "ConnectionMode";
        protected const string XML_CONTEXT = "Context";
        protected const string XML_APN = "AccessString";
        protected const string XML_USER_LOGON = "UserLogonCred";
        protected const string XML_USER_NAME = "UserName";
        protected const string XML_COMPRESSION = "Compression";
        protected const string XML_AUTH_PROTOCOL = "AuthProtocol";
        protected const string XML_PURPOSE_GROUP = "PurposeGroups";

        /// <summary>
        /// Settings of the chosen profile, copied from one _PROFILEs entry by refresh_xml_profiles
        /// and returned by the getters. Each refresh clears them first, so they stay empty when
        /// nothing is chosen.
        /// </summary>
        private string profApn;
        private string profAuthProt;
        private string profUserName;
        private string profProfileType;
        private string profDescription;

        /// <summary>
        /// Interface ID from the constructor. It is compared with IMbnConnection.InterfaceID, and,
        /// upper-cased, with the WinRT adapter GUID in braced "B" form.
        /// </summary>
        private string adapter_id;
        /// <summary>
        /// Name of the chosen profile. Connect passes it to the connection, and _GetNetworkProfiles
        /// matches it. refresh_xml_profiles sets it only when it picks a profile and does not clear
        /// it otherwise.
        /// </summary>
        private string connection_profile;

        /// <summary>
        /// WinRT profile whose adapter and name matched in the last lookup. It is set only on a
        /// match, so it keeps an earlier match when a later lookup finds none. getDataPlanLimit
        /// reads it.
        /// </summary>
        private ConnectionProfile _profile_obj;
        /// <summary>
        /// Set to true by update_adaptor and GetConnectionState when an MBN connection carries
        /// adapter_id. No method shown here sets it back to false.
        /// </summary>
        private bool valid_adaptor;

        /// <summary>
        /// Holds 1 while a FindConnectionProfilesAsync search is running. The callback sets it to
        /// 0, and the waiting thread polls it every 50 ms.
        /// </summary>
        private uint _flag_get_profiles;
        /// <summary>
        /// Profiles whose SimIccID equals the current SIM's, in the order GetConnectionProfiles
        /// returned them. ProfileDelete and the list getters key on their descriptions.
        /// </summary>
        private List<CONNECTION_PROFILES> _PROFILEs;

        /// <summary>
        /// Rebuilds _PROFILEs from the XML of every stored profile on this adapter, then picks one
        /// by a fixed priority. The order is: an exactly named custom default, then any custom
        /// default found by description, then the modem-provisioned internet profile, then a
        /// device-provisioned default, then the first in the list. It does not touch _profile_obj,
        /// so callers run update_adaptor afterwards to match the new choice.
        /// </summary>
        private void refresh_xml_profiles()
        {
            profApn = string.Empty;
            profAuthProt = string.Empty;
            profUserName = string.Empty;
            profProfileType = string.Empty;
            profDescription = string.Empty;
            // purpose is declared outside the loop and set to GENERIC for each profile, so a
            // profile with no purpose group is GENERIC.
            PROFILE_PURPOSE purpose;

            // With no adapter ID the method returns before the clear, so _PROFILEs keeps its old
            // entries while the prof* fields are already empty.
            if (string.IsNullOrEmpty(adapter_id))
            {
                logger.Warn("No valid adapter, quit this function");
                return;
            }

            // A lookup through update_adaptor is tried once. If the adapter still has no
            // connection, the old list is kept.
            if (!valid_adaptor)
            {
                update_adaptor();
                if (!valid_adaptor)
                {
                    logger.Warn("Adapter {0} is not valid, quit this function", adapter_id);
                    return;
                }
            }

            // The subscriber information supplies the SIM ICCID. It is used to filter profiles and
            // to build the exact custom profile name.
            MbnApi.IMbnConnectionProfileManager iMbnProfileMgr = new MbnApi.MbnConnectionProfileManager();
            MbnApi.IMbnInterfaceManager iMbnInterfaceMgr = new MbnApi.MbnInterfaceManager();
            MbnApi.IMbnInterface iMbnInterface = iMbnInterfaceMgr.GetInterface(adapter_id);
            MbnApi.IMbnSubscriberInformation imbnSubInfo = iMbnInterface.GetSubscriberInformation();

            // The list is cleared only after the adapter checks pass, so a failed check leaves the
            // previous list in place.
            _PROFILEs.Clear();

            // A null array skips parsing and the whole choice, so the prof* fields stay empty and
            // _PROFILEs stays empty.
            Array profiles = iMbnProfileMgr.GetConnectionProfiles(iMbnInterface);
            if (null != profiles)
            {
                int idx;
                foreach (MbnApi.IMbnConnectionProfile profile in profiles)
                {
                    string name = string.Empty;
                    string description = string.Empty;
                    string apn = string.Empty;
                    string username = string.Empty;
                    string authprot = string.Empty;
                    string type = string.Empty;
                    string isdefault = string.Empty;
                    string purp = string.Empty;
                    string iccid = string.Empty;
                    purpose = PROFILE_PURPOSE.GENERIC;

                    /* Load XML Profile Data */
                    string ProfileData = profile.GetProfileXmlData();
                    // An exception from LoadXml is not caught in this method. It leaves the method
                    // with _PROFILEs holding only the profiles added so far.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(ProfileData);

                    // Each field is read in its own try. When an element is missing, the [0] index
                    // gives null, so InnerText throws; the empty catch then leaves the field empty
                    // without affecting the other fields.
                    try
                    {
                        name = xmlDoc.GetElementsByTagName(XML_NAME)[0].InnerText;
                    }
                    catch { }
                    try
                    {
                        description = xmlDoc.GetElementsByTagName(XML_DESCRIPTION)[0].InnerText;
                    }
                    catch { }
                    try
                    {
                        iccid = xmlDoc.GetElementsByTagName(XML_SIM_ICC_ID)[0].InnerText;
                    }
                    catch { }
                    try
                    {
                        isdefault = xmlDoc.GetElementsByTagName(XML_IS_DEFAULT)[0].InnerText;
                    }
                    catch { }
                    try
                    {
                        type = xmlDoc.GetElementsByTagName(XML_CREATION_TYPE)[0].InnerText;
                    }
                    catch { }
                    // PurposeGroupGuid is read from inside the first PurposeGroups element. Only
                    // four fixed GUID strings map to specific purposes, compared exactly and
                    // case-sensitively. Any other text, or a missing element, leaves GENERIC.
                    try
                    {
                        /* First we get the containning node, then trace into the next node */
                        purp = xmlDoc.GetElementsByTagName(XML_PURPOSE_GROUP)[0]["PurposeGroupGuid"].InnerText;
                        if (purp.Equals("{3E5545D2-1137-4DC8-A198-33F1C657515F}"))
                            purpose = PROFILE_PURPOSE.INTERNET;
                        else if (purp.Equals("{53E2C5D3-D13C-4068-AA38-9C48FF2E55A8}"))
                            purpose = PROFILE_PURPOSE.MMS;
                        else if (purp.Equals("{474D66ED-0E4B-476B-A455-19BB1239ED13}"))
                            purpose = PROFILE_PURPOSE.IMS;
                        else if (purp.Equals("{6D42669F-52A9-408E-9493-1071DCC437BD}"))
                            purpose = PROFILE_PURPOSE.SUPL;
                        else
                            purpose = PROFILE_PURPOSE.GENERIC;
                    }
                    catch
                    {
                    }

                    // GetElementsByTagName returns an empty list rather than throwing when Context
                    // is absent. The [0] index then gives null and the catch leaves apn empty.
                    // AccessString is read before AuthProtocol, so a profile without an
                    // AccessString also ends with an empty authprot.
                    XmlNodeList xmlNodes = null;

                    try
                    {
                        xmlNodes = xmlDoc.GetElementsByTagName(XML_CONTEXT);
                        apn = xmlNodes[0][XML_APN].InnerText;
                        authprot = xmlNodes[0][XML_AUTH_PROTOCOL].InnerText;
                    }
                    catch
                    {
                    }
                    // The user name sits two levels down, Context/UserLogonCred/UserName. A
                    // missing level throws and is caught, leaving username empty.
                    if (null != xmlNodes)
                        try
                        {
                            XmlNodeList childNode = xmlNodes[0][XML_USER_LOGON].GetElementsByTagName(XML_USER_NAME);
                            if (null != childNode)
                                username = childNode[0].InnerText;
                        }
                        catch
                        {
                        }

                    /* Skip profiles not belongs to us */
                    if (!string.IsNullOrEmpty(iccid) && iccid.Equals(imbnSubInfo.SimIccID))
                    {
                        // Profiles with an empty ICCID or another SIM's ICCID are not added.
                        // IsDefault counts only if bool.TryParse accepts it as true: "true" or
                        // "True" gives true, while "1", "false" or an empty value gives false.
                        CONNECTION_PROFILES new_profile = new CONNECTION_PROFILES(name,
                                                                              description,
                                                                              bool.TryParse(isdefault, out bool is_default) && is_default,
                                                                              type,
                                                                              apn,
                                                                              username,
                                                                              authprot,
                                                                              purpose,
                                                                              iccid);
                        _PROFILEs.Add(new_profile);
                        logger.Info("[CM] New connection profile: {0}", new_profile.ToString());
                    }
                }

                /* First Solberex Custom Profile with IsDefault == 1 */

                if (-1 != (idx = this._PROFILEs.FindIndex(x => x.isdefault == true &&
                                                                x.name.Equals(string.Format("{0}##{1}", CUSTOM_PROFILE_NAME, imbnSubInfo.SimIccID)))))
                {
                    // Taken when a default profile's name equals CUSTOM_PROFILE_NAME##<this SIM's
                    // ICCID>, for example CUSTOM_PROFILE_NAME##123 for ICCID 123. FindIndex
                    // returns the first match, and the later branches run only if this one finds
                    // nothing.
                    this.profApn = string.Copy(this._PROFILEs[idx].apn);
                    this.profAuthProt = string.Copy(this._PROFILEs[idx].auth);
                    this.profUserName = string.Copy(this._PROFILEs[idx].username);
                    this.profProfileType = string.Copy(this._PROFILEs[idx].type);
                    this.profDescription = string.Copy(this._PROFILEs[idx].description);
                    this.connection_profile = string.Copy(this._PROFILEs[idx].name);
                    logger.Debug($"=====hit exactly ICCID custom profile====={Environment.NewLine}" +
                                $"name: \"{this.connection_profile}\"{Environment.NewLine}" +
                                $"description: \"{this.profDescription}\"{Environment.NewLine}" +
                                $"APN: \"{this.profApn}\"{Environment.NewLine}" +
                                $"UserName: \"{this.profUserName}\"{Environment.NewLine}" +
                                $"Type: \"{this.profProfileType}\"{Environment.NewLine}" +
                                $"ICCID: \"{this._PROFILEs[idx].iccid}\"{Environment.NewLine}" +
                                $"=========================================");
                }
                else if (-1 != (idx = this._PROFILEs.FindIndex(x => x.isdefault == true &&
                                                                    x.description.StartsWith(CUSTOM_PROFILE_NAME))))
                {
                    // Second choice: the first default profile whose description starts with
                    // CUSTOM_PROFILE_NAME, whatever its name or ICCID suffix.
                    this.profApn = string.Copy(this._PROFILEs[idx].apn);
                    this.profAuthProt = string.Copy(this._PROFILEs[idx].auth);
                    this.profUserName = string.Copy(this._PROFILEs[idx].username);
                    this.profProfileType = string.Copy(this._PROFILEs[idx].type);
                    this.profDescription = string.Copy(this._PROFILEs[idx].description);
                    this.connection_profile = string.Copy(this._PROFILEs[idx].name);
                    logger.Debug($"=====hit custom profile====={Environment.NewLine}" +
                                $"name: \"{this.connection_profile}\"{Environment.NewLine}" +
                                $"description: \"{this.profDescription}\"{Environment.NewLine}" +
                                $"APN: \"{this.profApn}\"{Environment.NewLine}" +
                                $"UserName: \"{this.profUserName}\"{Environment.NewLine}" +
                                $"Type: \"{this.profProfileType}\"{Environment.NewLine}" +
                                $"ICCID: \"{this._PROFILEs[idx].iccid}\"{Environment.NewLine}" +
                                $"=========================================");
                }
                else if (-1 != (idx = this._PROFILEs.FindIndex(x => x.name.StartsWith("!!##MBIMModemProvisionedContextInternetProfile##") &&
                                                                    x.iccid.Equals(imbnSubInfo.SimIccID))))
                {
                    // Third choice: a profile whose name starts with the modem-provisioned
                    // internet prefix and whose ICCID matches the SIM. Here IsDefault is not
                    // checked.
                    this.profApn = string.Copy(this._PROFILEs[idx].apn);
                    this.profAuthProt = string.Copy(this._PROFILEs[idx].auth);
                    this.profUserName = string.Copy(this._PROFILEs[idx].username);
                    this.profProfileType = string.Copy(this._PROFILEs[idx].type);
                    this.profDescription = string.Copy(this._PROFILEs[idx].description);
                    this.connection_profile = string.Copy(this._PROFILEs[idx].name);
                    logger.Debug($"=====hit auto provisioned internet profile====={Environment.NewLine}" +
                                $"name: \"{this.connection_profile}\"{Environment.NewLine}" +
                                $"description: \"{this.profDescription}\"{Environment.NewLine}" +
                                $"APN: \"{this.profApn}\"{Environment.NewLine}" +
                                $"UserName: \"{this.profUserName}\"{Environment.NewLine}" +
                                $"Type: \"{this.profProfileType}\"{Environment.NewLine}" +
                                $"ICCID: \"{this._PROFILEs[idx].iccid}\"{Environment.NewLine}" +
                                $"=========================================");
                }
                else if (-1 != (idx = this._PROFILEs.FindIndex(x => x.isdefault == true &&
                                                                    x.type.Equals("DeviceProvisioned"))))
                {
                    // Fourth choice: the first default profile whose creation type is exactly
                    // "DeviceProvisioned".
                    this.profApn = string.Copy(this._PROFILEs[idx].apn);
                    this.profAuthProt = string.Copy(this._PROFILEs[idx].auth);
                    this.profUserName = string.Copy(this._PROFILEs[idx].username);
                    this.profProfileType = string.Copy(this._PROFILEs[idx].type);
                    this.profDescription = string.Copy(this._PROFILEs[idx].description);
                    this.connection_profile = string.Copy(this._PROFILEs[idx].name);
                    logger.Debug($"=====hit auto provisioned profile====={Environment.NewLine}" +
                                $"name: \"{this.connection_profile}\"{Environment.NewLine}" +
                                $"description: \"{this.profDescription}\"{Environment.NewLine}" +
                                $"APN: \"{this.profApn}\"{Environment.NewLine}" +
                                $"UserName: \"{this.profUserName}\"{Environment.NewLine}" +
                                $"Type: \"{this.profProfileType}\"{Environment.NewLine}" +
                                $"ICCID: \"{this._PROFILEs[idx].iccid}\"{Environment.NewLine}" +
                                $"=========================================");
                }
                else
                {
                    // Last choice: the first entry in list order. With an empty list no profile is
                    // chosen, so the prof* fields stay empty and connection_profile keeps its
                    // previous value.
                    if (this._PROFILEs.Count > 0)
                    {
                        this.profApn = string.Copy(this._PROFILEs[0].apn);
                        this.profAuthProt = string.Copy(this._PROFILEs[0].auth);
                        this.profUserName = string.Copy(this._PROFILEs[0].username);
                        this.profProfileType = string.Copy(this._PROFILEs[0].type);
                        this.profDescription = string.Copy(this._PROFILEs[0].description);
                        this.connection_profile = string.Copy(this._PROFILEs[0].name);
                        logger.Debug($"=====no suitable profile, pick up the first====={Environment.NewLine}" +
                                $"name: \"{this.connection_profile}\"{Environment.NewLine}" +
                                $"description: \"{this.profDescription}\"{Environment.NewLine}" +
                                $"APN: \"{this.profApn}\"{Environment.NewLine}" +
                                $"UserName: \"{this.profUserName}\"{Environment.NewLine}" +
                                $"Type: \"{this.profProfileType}\"{Environment.NewLine}" +
                                $"ICCID: \"{this._PROFILEs[0].iccid}\"{Environment.NewLine}" +
                                $"=========================================");
                    }
                }
            }
        }

        /// <summary>
        /// On the first refresh valid_adaptor is false, so refresh_xml_profiles calls
        /// update_adaptor itself before any name is chosen. The explicit update_adaptor after it
        /// repeats the lookup with the newly chosen connection_profile.
        /// </summary>
        public MBN_CONNECTION_MANAGER(string interface_id)
        {
            this.connection_profile = string.Empty;
            this.profApn = string.Empty;
            this.profAuthProt = string.Empty;
            this.profUserName = string.Empty;
            // string.Copy throws ArgumentNullException for a null interface_id, so construction
            // fails before any MBN call.
            this.adapter_id = string.Copy(interface_id);

            _PROFILEs = new List<CONNECTION_PROFILES>();

            this.refresh_xml_profiles();
            this.update_adaptor();

            // ProfileDelete maps each description back to a name and does not change _PROFILEs, so
            // this foreach can run over the list safely. Two profiles with the same description
            // resolve to the first one's name.
            foreach(var p in _PROFILEs)
            {
                if (p.name.StartsWith(CUSTOM_PROFILE_NAME))
                {
                    ProfileDelete(p.description);
                }
            }
            // Read the profiles again, so neither the list nor the chosen profile is a deleted one.
            if (_PROFILEs.Exists(p => p.name.StartsWith(CUSTOM_PROFILE_NAME)))
                update_profile_info();

            // Reports only; the object is still constructed, and later calls retry the adapter
            // lookup through update_adaptor.
            if (!valid_adaptor)
                logger.Warn("No Network adaptor found!");
        }

        /// <summary>
        /// Finds the MBN connection whose InterfaceID equals adapter_id using case-sensitive
        /// CompareTo. On a match it marks the adapter valid and looks up the WinRT profile. With no
        /// match, valid_adaptor and _profile_obj are left unchanged and no search starts.
        /// Exceptions are logged, not thrown.
        /// </summary>
        private void update_adaptor()
        {
            try
            {
                MbnApi.IMbnConnectionManager connM = new MbnApi.MbnConnectionManager(); /* Connection manager */
                MbnApi.IMbnConnection[] connections = connM.GetConnections() as MbnApi.IMbnConnection[];

                foreach (MbnApi.IMbnConnection connection in connections)
                {
                    if (connection.InterfaceID.CompareTo(adapter_id) == 0)
                    {
                        valid_adaptor = true;

                        ConnectionProfileFilter filter = new ConnectionProfileFilter();
                        filter.IsWwanConnectionProfile = true;
                        // The flag is set to 1 before the handler is attached, so the handler's
                        // reset to 0 cannot be overwritten afterwards.
                        _flag_get_profiles = 1;
                        NetworkInformation.FindConnectionProfilesAsync(filter).Completed
                                = _GetNetworkProfiles;

                        // Blocks the calling thread, with no timeout, until _GetNetworkProfiles
                        // clears the flag, whatever the operation's status.
                        while (1 == _flag_get_profiles)
                        {
                            System.Threading.Thread.Sleep(50);
                        }

                        if (null != _profile_obj)
                        {
                            logger.Info("Connection Manager: profile {0} in used", _profile_obj.ProfileName);
                        }
                        else
                        {
                            logger.Error("Connection Manager: No profile found!");
                        }
                        // Only the first connection with this interface ID is used.
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                // GetHRForException gives the HRESULT of a COM failure, such as one from the MBN
                // calls, for the log line.
                int HResult = System.Runtime.InteropServices.Marshal.GetHRForException(exp);
                logger.Error("{0} - {1}", HResult, exp.Message);
            }

        }

        /// <summary>
        /// Public re-read. The refresh runs first so that the lookup in update_adaptor matches the
        /// profile chosen by that refresh.
        /// </summary>
        public void update_profile_info()
        {
            this.refresh_xml_profiles();
            this.update_adaptor();
        }

        public DataPlanSetting getDataPlanLimit()
        {
            DataPlanSetting data_limit = new DataPlanSetting();
            if (null != _profile_obj)
            {
                DataPlanStatus plan = _profile_obj.GetDataPlanStatus();
                // Requires _profile_obj from an earlier lookup. Without one, a default
                // DataPlanSetting is returned; a plan with no data limit gives 0 MB.
                data_limit.DataPlaninMB = plan.DataLimitInMegabytes.GetValueOrDefault();
                // NextBillingCycle is a nullable date, and an empty one becomes an empty string.
                data_limit.NextBillingCycle = plan.NextBillingCycle.ToString();
            }
            return data_limit;
        }

        /// <summary>
        /// Returns the name chosen by the last refresh that picked a profile, or an empty string if
        /// none has been picked.
        /// </summary>
        public string getProfileName()
        {
            return connection_profile;
        }

        public string getProfileDescription()
        {
            return profDescription;
        }

        /// <summary>
        /// Returns the interface ID exactly as passed to the constructor.
        /// </summary>
        public string getAdaptorId()
        {
            return adapter_id;
        }

        public string getAPNName()
        {
            return profApn;
        }

        public string getUserName()
        {
            return profUserName;
        }

        public string getAuthType()
        {
            return profAuthProt;
        }

        public string getProfileType()
        {
            return profProfileType;
        }

        /// <summary>
        /// Lists descriptions, not names, in _PROFILEs order. These are the strings ProfileDelete
        /// accepts.
        /// </summary>
        public List<string> getAllProfiles()
        {
            List<string> result = new List<string>();

            foreach (CONNECTION_PROFILES profile in this._PROFILEs)
                result.Add(profile.description);

            return result;
        }

        /// <summary>
        /// Includes every profile whose creation type is not exactly "UserProvisioned", including
        /// profiles whose type element was missing and so read as empty.
        /// </summary>
        public List<string> getAutoProvisionedProfiles()
        {
            List<string> result = new List<string>();

            foreach (CONNECTION_PROFILES profile in this._PROFILEs)
                if (!profile.type.Equals("UserProvisioned"))
                    result.Add(profile.description);

            return result;
        }

        /// <summary>
        /// Lists the descriptions of profiles whose creation type is exactly "UserProvisioned", in
        /// _PROFILEs order.
        /// </summary>
        public List<string> getUserProvisionedProfiles()
        {
            List<string> result = new List<string>();

            foreach (CONNECTION_PROFILES profile in this._PROFILEs)
                if (profile.type.Equals("UserProvisioned"))
                    result.Add(profile.description);

            return result;
        }

        /// <summary>
        /// Builds the profile XML text that ProfileUpdate passes to UpdateProfile or
        /// CreateConnectionProfile. Each optional element becomes an empty string when its value is
        /// empty, so its placeholder in the template leaves only whitespace. The two templates
        /// differ only in whether Context carries an AccessString element.
        /// </summary>
        static private string ConstructProfileXML(string name,
                                                    string description,
                                                    string iccid,
                                                    string subid,
                                                    string apn,
                                                    string username,
                                                    string password,
                                                    string compression,
                                                    string authprot,
                                                    string IsDefault)
        {
            // The caller's values are escaped, so XML special characters in them stay text.
            name = SecurityElement.Escape(name);
            description = SecurityElement.Escape(description);
            apn = SecurityElement.Escape(apn);
            username = SecurityElement.Escape(username);
            password = SecurityElement.Escape(password);
            // UserLogonCred is written only when a user name is given, so a password without a
            // user name is dropped.
            if (!string.IsNullOrEmpty(username))
            {
                username = string.Format(@" <UserLogonCred>
                                                <UserName>{0}</UserName>
                                                <Password>{1}</Password>
                                            </UserLogonCred>", username, password);
            }
            if (!string.IsNullOrEmpty(compression))
                compression = string.Format("<Compression>{0}</Compression>", compression);
            if (!string.IsNullOrEmpty(authprot))
                authprot = string.Format("<AuthProtocol>{0}</AuthProtocol>", authprot);
            // A null IsDefault is written as "false", and any other value, even an empty one, is
            // written as given. refresh_xml_profiles reads it back with bool.TryParse, so only
            // "true" in any letter case makes the profile a default.
            if (IsDefault != null)
                IsDefault = string.Format("<IsDefault>{0}</IsDefault>", IsDefault);
            else
                IsDefault = string.Format("<IsDefault>{0}</IsDefault>", "false");

            // With no description the element is left out. A later refresh then reads an empty
            // description, and such a profile cannot be found by description in ProfileDelete.
            if (!string.IsNullOrEmpty(description))
                description = string.Format("<Description>{0}</Description>", description);

            string profileXml = string.Empty;

            // Without an APN there is no AccessString element. The ICCID moves from placeholder 8
            // to 7 because the argument list is one shorter.
            if (string.IsNullOrEmpty(apn))
            {
                profileXml = string.Format(@"<MBNProfile xmlns='http://www.microsoft.com/networking/WWAN/profile/v1'>
                                                <Name>{0}</Name>
                                                    {1}
                                                    {2}
                                                <SubscriberID>{3}</SubscriberID>
                                                <SimIccID>{7}</SimIccID>
                                                <Context>
                                                    {4}
                                                    {5}
                                                    {6}
                                                </Context>
                                               </MBNProfile>"
                                            , name
                                            , description
                                            , IsDefault
                                            , subid
                                            , username
                                            , compression
                                            , authprot
                                            , iccid);
            }
            else
            {
                profileXml = string.Format(@"<MBNProfile xmlns='http://www.microsoft.com/networking/WWAN/profile/v1'>
                                                <Name>{0}</Name>
                                                    {1}
                                                    {2}
                                                <SubscriberID>{3}</SubscriberID>
                                                <SimIccID>{8}</SimIccID>
                                                <Context>
                                                    <AccessString>{4}</AccessString>
                                                    {5}
                                                    {6}
                                                    {7}
                                                </Context>
                                               </MBNProfile>"
                                            , name
                                            , description
                                            , IsDefault
                                            , subid
                                            , apn
                                            , username
                                            , compression
                                            , authprot
                                            , iccid);
            }

            // The full XML, including any escaped password, goes only to the Debug log.
            logger.Info("[CM] New XML profile \"{0}\" prepared, going to update", name);
            logger.Debug(profileXml);

            return profileXml;
        }

        /// <summary>
        /// Looks up the _PROFILEs entry whose name equals connection_profile. It returns false with
        /// a newly constructed profile when nothing is chosen or the chosen name is no longer in
        /// the list.
        /// </summary>
        public bool ReadProfileInUse(out CONNECTION_PROFILES profile)
        {
            profile = new CONNECTION_PROFILES();

            if (string.IsNullOrEmpty(this.connection_profile))
                return false;

            int idx = _PROFILEs.FindIndex(x => x.name.Equals(this.connection_profile));
            if (idx == -1)
                return false;
            profile = this._PROFILEs[idx];
            return true;
        }

        /// <summary>
        /// Maps a description to the first profile in _PROFILEs that has it, then deletes that name
        /// on the first interface from GetInterfaces. _PROFILEs is not refreshed here, so callers
        /// run update_profile_info to drop the deleted entry.
        /// </summary>
        public bool ProfileDelete(string profileDescription)
        {
            string profileName = string.Empty;

            try
            {
                MbnApi.IMbnConnectionProfileManager iMbnProfileMgr = new MbnApi.MbnConnectionProfileManager();
                MbnApi.IMbnInterfaceManager iMbnInterfaceMgr = new MbnApi.MbnInterfaceManager();
                MbnApi.IMbnInterface[] mbnInterfaces = (MbnApi.IMbnInterface[])(iMbnInterfaceMgr.GetInterfaces());
                foreach (CONNECTION_PROFILES profile in _PROFILEs)
                {
                    if (profile.description.Equals(profileDescription))
                    {
                        profileName = profile.name;
                        break;
                    }
                }
                // An unknown description returns false before any profile is looked up.
                if (profileName.Equals(string.Empty))
                {
                    return false;
                }

                // The loop returns inside its first pass, so only the first interface is used. No
                // interfaces at all gives false.
                foreach (MbnApi.IMbnInterface iMbnInterface in mbnInterfaces)
                {
                    // GetConnectionProfile throws when that interface has no profile with this
                    // name, and the catch turns that into false.
                    iMbnProfileMgr.GetConnectionProfile(iMbnInterface, profileName).Delete();
                    return true;
                }
            }
            catch (Exception exp)
            {
                logger.Error(exp.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Works on the first interface from GetInterfaces only, since the loop returns in its
        /// first pass. If a custom profile for that interface's SIM exists in _PROFILEs, its XML is
        /// replaced; otherwise a new profile is created. On success _PROFILEs is refreshed, but
        /// _profile_obj is not looked up again.
        /// </summary>
        public bool ProfileUpdate(string profileDescription, string apn, string username, string password, string compression, string authprot, string IsDefault)
        {
            string profileName = string.Empty;
            string profileXml = string.Empty;

            try
            {
                MbnApi.IMbnConnectionProfileManager iMbnProfileMgr = new MbnApi.MbnConnectionProfileManager();
                MbnApi.IMbnInterfaceManager iMbnInterfaceMgr = new MbnApi.MbnInterfaceManager();
                MbnApi.IMbnInterface[] mbnInterfaces = (MbnApi.IMbnInterface[])(iMbnInterfaceMgr.GetInterfaces());

                foreach (MbnApi.IMbnInterface iMbnInterface in mbnInterfaces)
                {
                    MbnApi.IMbnSubscriberInformation imbnSubInfo = iMbnInterface.GetSubscriberInformation();

                    // The existing profile is found by name prefix and ICCID, not by
                    // profileDescription, so a call with another description still overwrites the
                    // same custom profile.
                    int idx = _PROFILEs.FindIndex(x => x.name.StartsWith(CUSTOM_PROFILE_NAME) && x.iccid == imbnSubInfo.SimIccID);
                    if (idx >= 0)
                        profileName = _PROFILEs[idx].name;

                    if (idx >= 0) /* Update existing profile */
                    {
                        try
                        {
                            MbnApi.IMbnConnectionProfile pMbnProfile = iMbnProfileMgr.GetConnectionProfile(iMbnInterface, profileName);
                            profileXml = ConstructProfileXML(profileName,
                                                                profileDescription,
                                                                imbnSubInfo.SimIccID,
                                                                imbnSubInfo.SubscriberID,
                                                                apn,
                                                                username,
                                                                password,
                                                                compression,
                                                                authprot,
                                                                IsDefault);
                            // UpdateProfile receives fully rebuilt XML, so any field passed as
                            // empty, such as username or authprot, is absent from the stored
                            // profile afterwards.
                            pMbnProfile.UpdateProfile(profileXml);
                        }
                        catch(Exception)
                        {
                            logger.Error("[CM] Profile \"{0}\" update failed", profileName);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Example: with ICCID 123 and a description starting with
                            // CUSTOM_PROFILE_NAME, the new name is CUSTOM_PROFILE_NAME##123, which
                            // the exact-name branch of refresh_xml_profiles looks for. Any other
                            // description is used as the name itself.
                            if (profileDescription.StartsWith(CUSTOM_PROFILE_NAME))
                            {
                                profileName = string.Format("{0}##{1}",
                                                            CUSTOM_PROFILE_NAME,
                                                            imbnSubInfo.SimIccID);
                            }
                            else
                            {
                                profileName = profileDescription;
                            }
                            profileXml = ConstructProfileXML(profileName,
                                                                profileDescription,
                                                                imbnSubInfo.SimIccID,
                                                                imbnSubInfo.SubscriberID,
                                                                apn,
                                                                username,
                                                                password,
                                                                compression,
                                                                authprot,
                                                                IsDefault);
                            iMbnProfileMgr.CreateConnectionProfile(profileXml);
                        }
                        catch (Exception)
                        {
                            logger.Error("[CM] Profile \"{0}\" create failed", profileName);
                            return false;
                        }
                    }

                    // The refresh after this rereads the stored profiles, so the new or changed
                    // profile can become the chosen one by the usual priority.
                    logger.Debug("APN:{0}, Username:{1}, isdefault:{2}", apn, username, IsDefault);
                    logger.Info("Profile {0} successfully updated/created", profileName);

                    /* Update Profile here */
                    this.refresh_xml_profiles();
                    return true;
                }
            }
            catch (Exception exp)
            {
                // Reached when creating the MBN managers or listing interfaces fails. The method
                // then falls through to false.
                logger.Error(exp.Message);
            }

            return false;
        }

        /* Retrieve Connection State */
        public MbnApi.MBN_ACTIVATION_STATE GetConnectionState(out string profile, out MbnApi.IMbnConnection Mbn_interface)
        {
            // Returns the activation state of the adapter's connection. The profile out value is
            // profDescription, the description of the profile chosen here; the name the connection
            // reports is read into profileName and not returned. Any exception leaves NONE and
            // null.
            if (!this.valid_adaptor)
                this.update_adaptor();

            MbnApi.MBN_ACTIVATION_STATE result = MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_NONE;
            Mbn_interface = null;
            profile = string.Empty;
            string profileName = string.Empty;

            if (valid_adaptor)
            {
                try
                {
                    // The connection manager is the same one used in update_adaptor. A null from
                    // GetConnections returns NONE with profile left empty.
                    MbnApi.IMbnConnectionManager connM = new MbnApi.MbnConnectionManager(); /* Connection manager */
                    MbnApi.IMbnConnection[] connections = connM.GetConnections() as MbnApi.IMbnConnection[];
                    if (null == connections)
                        return result;
                    foreach (MbnApi.IMbnConnection connection in connections)
                    {
                        if (connection.InterfaceID.CompareTo(adapter_id) == 0)
                        {
                            // GetConnectionState fills the state and the connection's profile name
                            // in one call.
                            connection.GetConnectionState(out result, out profileName);
                            valid_adaptor = true;
                            Mbn_interface = connection;
                            // Callers get the description of the profile chosen here, even if the
                            // connection is using a different profile.
                            profile = this.profDescription;
                            break;
                        }
                    }
                }
                catch
                {
                }

            }
            else
            {
                // With no valid adapter the result stays NONE and no connection object is
                // returned.
                profile = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Completion handler for FindConnectionProfilesAsync. It picks the first WWAN profile
        /// whose adapter GUID in braced "B" form and profile name both equal adapter_id and
        /// connection_profile, ignoring case through ToUpper. It clears _flag_get_profiles on every
        /// return path, which ends the wait loops in update_adaptor and Connect.
        /// </summary>
        void _GetNetworkProfiles(IAsyncOperation<IReadOnlyList<ConnectionProfile>> asyncInfo,
                                    AsyncStatus asyncStatus)
        {
            if (AsyncStatus.Completed == asyncStatus)
            {
                /* Get the WWAN Profiles */
                IReadOnlyList<ConnectionProfile> profiles =
                asyncInfo.GetResults();

                // An empty result ends the search early; _profile_obj keeps any earlier match.
                if (profiles.Count == 0)
                {
                    logger.Error("no profiles....");
                    _flag_get_profiles = 0;
                    return;
                }

                foreach (ConnectionProfile profile
                    in profiles)
                {
                    // Profiles with no NetworkAdapter are skipped before the GUID is read. Because
                    // both sides are upper-cased, "{ab...}" and "{AB...}" count as equal.
                    if (null != profile.NetworkAdapter &&
                        0 == string.Compare(profile.NetworkAdapter.NetworkAdapterId.ToString("B").ToUpper(), adapter_id.ToUpper()) &&
                        0 == string.Compare(profile.ProfileName.ToUpper(), connection_profile.ToUpper()))
                    {
                        _profile_obj = profile;
                        break;
                    }
                }
            }
            // A status other than Completed also clears the flag, leaving _profile_obj unchanged.
            _flag_get_profiles = 0;
        }

        /* Connect to the internet */
        public uint Connect()
        {
            // Starts a connection only when the adapter's state is DEACTIVATED, a connection
            // object was returned, and a profile name is chosen; otherwise result stays 0. With a
            // valid adapter, the profile lookup and refresh run in every case, even when no
            // connect was attempted.
            uint result = 0;
            if (!this.valid_adaptor)
                this.update_adaptor();
            if (this.valid_adaptor)
            {
                if (MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_DEACTIVATED == this.GetConnectionState(out _, out MbnApi.IMbnConnection connection) && null != connection && connection_profile != string.Empty)
                {
                    try
                    {
                        // Profile mode makes the connection use a stored profile by its name.
                        // result receives the value reported by the MBN Connect call.
                        connection.Connect(MbnApi.MBN_CONNECTION_MODE.MBN_CONNECTION_MODE_PROFILE, connection_profile, out result);
                    }
                    catch (Exception exp)
                    {
                        logger.Error(exp.Message);
                    }
                }
                // Repeats the lookup in update_adaptor, blocking until the callback clears the
                // flag.
                ConnectionProfileFilter filter = new ConnectionProfileFilter();
                filter.IsWwanConnectionProfile = true;
                _flag_get_profiles = 1;
                NetworkInformation.FindConnectionProfilesAsync(filter).Completed
                        = _GetNetworkProfiles;
                while (1 == _flag_get_profiles)
                {
                    System.Threading.Thread.Sleep(50);
                }
                if (null != _profile_obj)
                {
                    logger.Info("Connection Manager: profile {0} in used", _profile_obj.ProfileName);
                }
                else
                {
                    logger.Error("Connection Manager: No profile found!");
                }
                // The refresh comes after the lookup, so _profile_obj matches the name chosen
                // before this refresh, not any new choice it makes.
                refresh_xml_profiles();
            }
            else
            {
                logger.Warn("Invalid adapter ID, no action!");
            }

            return result;
        }

        /// <summary>
        /// Reads the InternetAlwaysOn value under the adapter's key in the 64-bit HKLM view. It
        /// returns true only when the value is exactly 98306. A missing key, a missing value (read
        /// as 0) or a non-integer value that fails the cast all give false.
        /// </summary>
        public bool GetRoamingEnabledStat()
        {
            string regKey = string.Format(@"SOFTWARE\Microsoft\WwanSvc\RoamingPolicyForPhone\{0}", adapter_id);
            RegistryKey regVal = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(regKey, false);
            if (null == regVal)
            {
                return false;
            }
            try
            {
                int value32Data = (int)regVal.GetValue("InternetAlwaysOn",0);
                regVal.Close();
                if (value32Data == 98306)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The value named by adapter_id under DisallowAutoConnectByClient decides the result, and
        /// 0 means true. A missing value defaults to 0 and so returns true, while a missing key
        /// returns false; a non-integer value fails the cast and returns false.
        /// </summary>
        public bool GetAutoConnectEnabledStat()
        {
            string regKey = string.Format(@"SOFTWARE\Microsoft\WwanSvc\DisallowAutoConnectByClient");
            RegistryKey regVal = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(regKey, false);
            if (null == regVal)
            {
                return false;
            }
            try
            {
                int value32Data = (int)regVal.GetValue(this.adapter_id,0);
                regVal.Close();
                if (value32Data == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /* Disconnect to the internet */
        public uint Disconnect()
        {
            // Disconnects only when the adapter's connection is ACTIVATED. result receives the
            // value from the MBN Disconnect call and stays 0 when no call is made.
            uint result = 0;
            if (!this.valid_adaptor)
                this.update_adaptor();
            if( valid_adaptor && 
                MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED == this.GetConnectionState(out _, out MbnApi.IMbnConnection connection) && 
                null != connection)
            {
                connection.Disconnect(out result);
            }
            return result;
        }

        public void SetAutoConnect()
        {
        }
        
        public void stop()
        {
        }
    }
}
