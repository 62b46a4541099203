using System;


namespace RenbeLia.QMI
{
    //---------------------------------------------------------------------------
    // QMI Enums
    //---------------------------------------------------------------------------

    /// <summary>
    /// Service types
    /// </summary>
    public enum eQMIService
    {
        // Base Service
        eQMI_SVC_ENUM_BEGIN = -1,               //!<  Start of enumeration
        /// <summary>
        /// Values are the service ids used on the wire, so they must not be renumbered.
        /// </summary>
        eQMI_SVC_CONTROL = 0x00,               //!<  QMI_CTL, Control Service [QMUX]
                                               // Version 1.x
        eQMI_SVC_WDS = 0x01,                   //!<  QMI_WDS, Wireless Data Service
        /// <summary>
        /// The range markers share values with real services, so switch statements cannot list both
        /// a marker and its service.
        /// </summary>
        eQMI_SVC_RANGE0_STARTS = eQMI_SVC_WDS,

        eQMI_SVC_DMS = 0x02,                   //!<  QMI_DMS, Data Management Service
        eQMI_SVC_NAS = 0x03,                   //!<  QMI_NAS, Network Service
        eQMI_SVC_QOS = 0x04,                   //!<  QMI_QOS, Quality Of Service
        eQMI_SVC_WMS = 0x05,                   //!<  QMI_WMS, SMS (Wireless Messaging Service)
        eQMI_SVC_PDS = 0x06,                   //!<  QMI_PDS, Position Determination [GPS] Service
        eQMI_SVC_AUTH = 0x07,                   //!<  QMI_AUTH,Authentication Service                   
        /// <summary>
        /// Range 0 runs from WDS to AUTH inclusive, which is 0x01 to 0x07.
        /// </summary>
        eQMI_SVC_RANGE0_STOP = eQMI_SVC_AUTH,

        // Version 1.1
        eQMI_SVC_VOICE = 0x09,                   //!<  QMI_VOICE, Voice Service
        /// <summary>
        /// 0x08 is skipped, so none of these members takes that value.
        /// </summary>
        eQMI_SVC_CAT = 0x0A,      //!<  QMI_CAT2, Card Application Toolkit v2 Service
        eQMI_SVC_UIM = 0x0B,                   //!<  QMI_UIM, User Identity Module Service
        eQMI_SVC_PBM = 0x0C,                   //!<  QMI_PBM, Phone Book Management Service

        // Version 1.2
        eQMI_SVC_LOC = 0x10,                   //!<  QMI_LOC, Location Service
        eQMI_SVC_SAR = 0x11,                   //!<  QMI_SAR, 
        eQMI_SVC_IMS = 0x12,                   //!<  QMI_IMS,  IP Multimedia subsystem Presence Service    

        // Version 1.9
        eQMI_SVC_TMD = 0x18,                   //!<  QMI_TMD (Thermal Mitigation and Detection) Service
                                              
        // Version 1.10  
        eQMI_SVC_IMSA = 0x21,                       //!<  QMI_IMSA, IP Multimedia subsystem Application Service

        // Reserved for Sierra Wireless
        eQMI_SVC_RANGE1_START = 0xE0,                   //!<  Sierra Wireless range starts from this point

        /// <summary>
        /// These vendor ids fall inside range 1, which runs from 0xE0 to 0xF6.
        /// </summary>
        eQMI_SVC_RMS = 0xE1,                   //!<  QMI_RMS, Remote Management Service
        eQMI_SVC_OMA = 0xE2,                   //!<  passthrough OMA service

        eQMI_SVC_SWIOMA_MDM9600 = 0xF0,       //!<  Sierra OMA 9600
        eQMI_SVC_AUDIO = 0xF1,                //!<  Sierra Android Audio
        eQMI_SVC_SWI_M2M_CMD = 0xF3,          //!<  Sierra m2m contains Device Controls
        eQMI_SVC_SWIOMA_MDM6600 = 0xF4,       //!<  Sierra OMA 6600
        eQMI_SVC_SWIAUDIO = 0xF5,              //!<  Sierra Audio,
        eQMI_SVC_SWI_LOC = 0xF6,              //!<  Sierra Location
        /// <summary>
        /// Range 1 stops at SWI_LOC, so services at 0xF7 and above are outside it even though they
        /// are vendor ids.
        /// </summary>
        eQMI_SVC_RANGE1_STOP = eQMI_SVC_SWI_LOC,

        // To End
        eQMI_SVC_DCS = 0xF7,      //!< QMI_DCS, Device Configuration Service
        /// <summary>
        /// 0xF9 to 0xFC are unassigned here.
        /// </summary>
        eQMI_SVC_FMS = 0xF8,      //!< QMI_FMS, Firmware Management Service

        eQMI_SVC_SWI_M2M_CMD_2 = 0xFD,          //!<  Sierra m2m contains Device Controls
        eQMI_SVC_SWI_DMS = 0xFE,       //!<  QMI_DMS passthrough configuration
        //---------------------------------------------------------------------------

        eQMI_SVC_ENUM_END = 0xFF,               //!<  End of enumeration
    }

    /// <summary>
    /// QMI message types
    /// </summary>
    public enum eQMIType
    {
        /// <summary>
        /// The -1 marker lies outside the on-wire values 0 and 1 and flags a type that could not be
        /// determined.
        /// </summary>
        eQMI_TYPE_UNKNOWN = -1,                //!<  Invalid Unknown Type
        eQMI_TYPE_RESP = 0,                    //!<  Respose to a command   
        /// <summary>
        /// Indications are unsolicited and arrive only for events enabled earlier.
        /// </summary>
        eQMI_TYPE_IND = 1,                    //!<  Indication to update of a previously enabled event   
    }






}
