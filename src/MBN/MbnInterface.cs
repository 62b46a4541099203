/*
 * Declares the managed view of the Windows Mobile Broadband COM API, together with a small profile
 * purpose enum. The interfaces are IUnknown-based COM imports. Calls on an object such as
 * IMbnInterfaceManager go through vtable slots in declaration order, and a sink object implements
 * the *Events interfaces to receive notifications. Asynchronous requests such as
 * SetSoftwareRadioState and SetRegisterMode return a requestID, which later comes back in the
 * matching On...Complete callback with an HRESULT status. The enums and structs carry the values
 * these calls pass and return, and their numbers are fixed to the native definitions.
 */
using System;
using System.Runtime.InteropServices;


namespace RenbeLia.MBN
{

    //---------------------------------------------------------------------------
    // MBN API Structures
    //---------------------------------------------------------------------------

    ///
    /// Defines constants for different profile purposes.
    ///
    public enum PROFILE_PURPOSE
    {
        /// <summary>
        /// No explicit values are given, so GENERIC is 0 and each later member is one higher,
        /// ending with SUPL at 4. Inserting a member shifts the value of every member after it.
        /// </summary>
        GENERIC,
        INTERNET,
        MMS,
        IMS,
        SUPL
    }
}


/// \cond HIDDEN_SYMBOLS *This symbol will be hidden from doxygen.*
// Auto generated from the header files - Some changes applied
namespace MbnApi
{
    #region Imports
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    #endregion
    /// <summary>
    /// Expose MbnInterface-level events
    /// </summary>
    [ComImport, Guid("DCBBBAB6-2002-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnInterfaceEvents
    {
        /// <summary>
        /// Native code calls these methods by vtable position, so the order of all eight
        /// declarations must match the native interface exactly. Each callback receives the
        /// interface whose state changed, and the sink reads the new state from that object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnInterfaceCapabilityAvailable([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSubscriberInformationChange([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReadyStateChange([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnEmergencyModeChange([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnHomeProviderAvailable([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnPreferredProvidersChange([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        /// <summary>
        /// requestID identifies which earlier preferred-provider request finished. status arrives
        /// as a raw HRESULT int because of UnmanagedType.Error, not as an exception, so the sink
        /// must test it itself: zero or positive means success, and negative means failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSetPreferredProvidersComplete([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface, [In]uint requestID, [In, MarshalAs(UnmanagedType.Error)]int status);
        /// <summary>
        /// Uses the same requestID and raw HRESULT convention as OnSetPreferredProvidersComplete,
        /// here for a network scan request.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnScanNetworkComplete([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface, [In]uint requestID, [In, MarshalAs(UnmanagedType.Error)]int status);
    }
    /// <summary>
    /// Expose MbnInterfaceManager
    /// </summary>
    [ComImport, Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnInterfaceManager
    {
        /// <summary>
        /// InterfaceID is passed as a null-terminated UTF-16 pointer. The method has no
        /// PreserveSig, so a failing HRESULT reaches the caller as an exception rather than as a
        /// null return.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        IMbnInterface GetInterface([In, MarshalAs(UnmanagedType.LPWStr)]string InterfaceID);

        /// <summary>
        /// Returns a SAFEARRAY of IUnknown pointers as an untyped Array. The caller must cast each
        /// element to IMbnInterface before calling anything on it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(IMbnInterface))]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Array GetInterfaces();
    }
    /// <summary>
    /// The sink receives a new interface object on arrival and the departing one on removal. A
    /// caller that keeps its own list of devices can add and remove entries by these objects.
    /// </summary>
    [ComImport, Guid("DCBBBAB6-201C-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnInterfaceManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnInterfaceArrival([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnInterfaceRemoval([In, MarshalAs(UnmanagedType.Interface)]IMbnInterface oldInterface);
    }
    [ComImport, Guid("DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnRadio
    {
        /// <summary>
        /// The interface is IUnknown-based, so the DispId values play no part in calls. The two
        /// property getters take the first vtable slots in declaration order, ahead of
        /// SetSoftwareRadioState.
        /// </summary>
        [DispId(0x1503)]
        MBN_RADIO SoftwareRadioState { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(0x1504)]
        MBN_RADIO HardwareRadioState { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The requestID written here is the one IMbnRadioEvents.OnSetSoftwareRadioStateComplete
        /// later reports, which lets a caller match that completion to this request.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetSoftwareRadioState([In]MBN_RADIO radioState, out uint requestID);
    }
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("DCDDDAB6-201F-4BBB-AAEE-338E368AF6FA"), TypeIdentifier]
    public interface IMbnRadioEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRadioStateChange([In, MarshalAs(UnmanagedType.Interface)]IMbnRadio newInterface);
        /// <summary>
        /// status is a raw HRESULT int, not an exception. A negative value means the radio state
        /// change failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSetSoftwareRadioStateComplete([In, MarshalAs(UnmanagedType.Interface)]IMbnRadio newInterface, [In]uint requestID, [In, MarshalAs(UnmanagedType.Error)]int status);
    }
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("DCBBBAB6-2009-4BBB-AAEE-338E368AF6FA"), TypeIdentifier]
    public interface IMbnRegistration
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        MBN_REGISTER_STATE GetRegisterState();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        MBN_REGISTER_MODE GetRegisterMode();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string GetProviderID();
        /// <summary>
        /// Each gap holds the vtable slot of one method not declared here: provider name, roaming
        /// text and available data classes, then the registration and packet attach network errors.
        /// </summary>
        void _VtblGap1_1();
        void _VtblGap2_1();
        void _VtblGap3_1();
        /// <summary>
        /// The result holds MBN_DATA_CLASS bits as a uint. For example, UMTS with HSDPA is 4 | 8 =
        /// 12, so test single bits with a mask rather than comparing the whole value to one enum
        /// member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint GetCurrentDataClass();
        /// <summary>
        /// These two gaps keep SetRegisterMode at its native slot. Removing or reordering either
        /// one would make the call land on a different native method.
        /// </summary>
        void _VtblGap4_1();
        void _VtblGap5_1();
        /// <summary>
        /// providerID is passed as a UTF-16 pointer, and dataClass is a bitmask of MBN_DATA_CLASS
        /// values. The requestID written out comes back in
        /// IMbnRegistrationEvents.OnSetRegisterModeComplete.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetRegisterMode([In]MBN_REGISTER_MODE registerMode, [In, MarshalAs(UnmanagedType.LPWStr)]string providerID, [In]uint dataClass, out uint requestID);
    }
    [ComImport, Guid("DCBBBAB6-200A-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnRegistrationEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRegisterModeAvailable([In, MarshalAs(UnmanagedType.Interface)]IMbnRegistration newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnRegisterStateChange([In, MarshalAs(UnmanagedType.Interface)]IMbnRegistration newInterface);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnPacketServiceStateChange([In, MarshalAs(UnmanagedType.Interface)]IMbnRegistration newInterface);
        /// <summary>
        /// status is a raw HRESULT and is not converted to an exception. Zero or positive means
        /// success, and negative means failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnSetRegisterModeComplete([In, MarshalAs(UnmanagedType.Interface)]IMbnRegistration newInterface, [In]uint requestID, [In, MarshalAs(UnmanagedType.Error)]int status);
    }
    [ComImport, Guid("DCBBBAB6-2003-4BBB-AAEE-338E368AF6FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IMbnSignal
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        uint GetSignalStrength();
    }
    [ComImport, TypeIdentifier, Guid("459ECC43-BCF5-11DC-A8A8-001321F1405F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMbnSubscriberInformation
    {
        [DispId(0x50E)]
        string SubscriberID { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x50E), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(0x50F)]
        string SimIccID { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x50F), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// TelephoneNumbers comes back as an untyped Array, so callers must cast each element when
        /// reading it.
        /// </summary>
        [DispId(0x601)]
        Array TelephoneNumbers { [DispId(0x601), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
    }
    /// <summary>
    /// Members are listed out of numeric order. Only the explicit numbers matter when a native
    /// integer is converted to this enum.
    /// </summary>
    [Guid("EFB7C00D-BDCD-11DC-A8A8-001321F1405F"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_ACTIVATION_STATE")]
    public enum MBN_ACTIVATION_STATE
    {
        MBN_ACTIVATION_STATE_ACTIVATING = 2,
        MBN_ACTIVATION_STATE_ACTIVATED = 1,
        MBN_ACTIVATION_STATE_NONE = 0,
        MBN_ACTIVATION_STATE_DEACTIVATED = 3,
        MBN_ACTIVATION_STATE_DEACTIVATING = 4
    }
    [Guid("DCBBBAB6-6002-4BBB-AAEE-338E368AF6FA"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_CELLULAR_CLASS")]
    public enum MBN_CELLULAR_CLASS
    {
        MBN_CELLULAR_CLASS_NONE = 0,
        MBN_CELLULAR_CLASS_GSM = 1,
        MBN_CELLULAR_CLASS_CDMA = 2
    }
    [Guid("F601E1EB-BDCD-11DC-A8A8-001321F1405F"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_CONNECTION_MODE")]
    public enum MBN_CONNECTION_MODE
    {
        MBN_CONNECTION_MODE_PROFILE = 0,
        MBN_CONNECTION_MODE_TMP_PROFILE = 1
    }
    /// <summary>
    /// Each member is a single bit, so a uint dataClass field can hold several at once. CUSTOM is
    /// -2147483648, the top bit, which becomes 0x80000000 when cast to the uint fields that store
    /// these flags.
    /// </summary>
    [Guid("83A34F4C-BDC4-11DC-A8A8-001321F1405F"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_DATA_CLASS")]
    public enum MBN_DATA_CLASS
    {
        MBN_DATA_CLASS_NONE = 0,
        MBN_DATA_CLASS_GPRS = 1,
        MBN_DATA_CLASS_EDGE = 2,
        MBN_DATA_CLASS_UMTS = 4,
        MBN_DATA_CLASS_HSDPA = 8,
        MBN_DATA_CLASS_HSUPA = 0x10,
        MBN_DATA_CLASS_LTE = 0x20,
        MBN_DATA_CLASS_1XRTT = 0x10000,
        MBN_DATA_CLASS_1XEVDO = 0x20000,
        MBN_DATA_CLASS_1XEVDO_REVA = 0x40000,
        MBN_DATA_CLASS_1XEVDV = 0x80000,
        MBN_DATA_CLASS_3XRTT = 0x100000,
        MBN_DATA_CLASS_1XEVDO_REVB = 0x200000,
        MBN_DATA_CLASS_UMB = 0x400000,
        MBN_DATA_CLASS_CUSTOM = -2147483648
    }
    [Guid("386077A0-275B-45B6-9B32-C343A6749E86"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_DEVICE_SERVICES_INTERFACE_STATE")]
    public enum MBN_DEVICE_SERVICES_INTERFACE_STATE
    {
        /// <summary>
        /// No explicit values are given, so ARRIVAL is 0 and REMOVAL is 1.
        /// </summary>
        MBN_DEVICE_SERVICES_CAPABLE_INTERFACE_ARRIVAL,
        MBN_DEVICE_SERVICES_CAPABLE_INTERFACE_REMOVAL
    }
    /// <summary>
    /// Sequential layout copies fields in declaration order, so this field order and Pack=4 must
    /// match the native struct. The BStr fields are marshalled from BSTRs into managed strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4), Guid("CD1A4B17-BDC9-11DC-A8A8-001321F1405F"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_INTERFACE_CAPS")]
    public struct MBN_INTERFACE_CAPS
    {
        public MBN_CELLULAR_CLASS cellularClass;
        public MBN_VOICE_CLASS voiceClass;
        /// <summary>
        /// dataClass holds MBN_DATA_CLASS bits as a plain uint. It must be masked, or cast, before
        /// it is compared with enum members.
        /// </summary>
        public uint dataClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customDataClass;
        public uint gsmBandClass;
        public uint cdmaBandClass;
        [MarshalAs(UnmanagedType.BStr)]
        public string customBandClass;
        public uint smsCaps;
        public uint controlCaps;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceID;
        [MarshalAs(UnmanagedType.BStr)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.BStr)]
        public string model;
        [MarshalAs(UnmanagedType.BStr)]
        public string firmwareInfo;
    }
    /// <summary>
    /// Follows the same sequential, Pack=4 layout rule as MBN_INTERFACE_CAPS. dataClass again
    /// carries MBN_DATA_CLASS bits as a uint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4), Guid("DCBBBAB6-9005-4BBB-AAEE-338E368AF6FA"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_PROVIDER")]
    public struct MBN_PROVIDER
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string providerID;
        public uint providerState;
        [MarshalAs(UnmanagedType.BStr)]
        public string providerName;
        public uint dataClass;
    }
    /// <summary>
    /// Only two values exist. SetSoftwareRadioState takes one of them, and both radio state
    /// properties return one.
    /// </summary>
    [Guid("532A3FE4-BDE6-11DC-A8A8-001321F1405F"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_RADIO")]
    public enum MBN_RADIO
    {
        MBN_RADIO_ON = 1,
        MBN_RADIO_OFF = 0
    }
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_READY_STATE"), Guid("DCBBBAB6-6003-4BBB-AAEE-338E368AF6FA")]
    public enum MBN_READY_STATE
    {
        MBN_READY_STATE_OFF = 0,
        MBN_READY_STATE_INITIALIZED = 1,
        MBN_READY_STATE_SIM_NOT_INSERTED = 2,
        MBN_READY_STATE_BAD_SIM = 3,
        MBN_READY_STATE_FAILURE = 4,
        MBN_READY_STATE_NOT_ACTIVATED = 5,
        MBN_READY_STATE_DEVICE_LOCKED = 6,
        MBN_READY_STATE_DEVICE_BLOCKED = 7
    }
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_REGISTER_MODE"), Guid("D7F73F35-BDCD-11DC-A8A8-001321F1405F")]
    public enum MBN_REGISTER_MODE
    {
        MBN_REGISTER_MODE_NONE = 0,
        MBN_REGISTER_MODE_AUTOMATIC = 1,
        MBN_REGISTER_MODE_MANUAL = 2
    }
    /// <summary>
    /// HOME is 3 and ROAMING is 4 even though they are listed in the other order. Compare against
    /// the named members and never rely on declaration position.
    /// </summary>
    [TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_REGISTER_STATE"), Guid("DCBBBAB6-6009-4BBB-AAEE-338E368AF6FA")]
    public enum MBN_REGISTER_STATE
    {
        MBN_REGISTER_STATE_NONE = 0,
        MBN_REGISTER_STATE_ROAMING = 4,
        MBN_REGISTER_STATE_HOME = 3,
        MBN_REGISTER_STATE_DEREGISTERED = 1,
        MBN_REGISTER_STATE_SEARCHING = 2,
        MBN_REGISTER_STATE_PARTNER = 5,
        MBN_REGISTER_STATE_DENIED = 6
    }
    [Guid("DCBBBAB6-6012-4BBB-AAEE-338E368AF6FA"), TypeIdentifier("dcbbbab6-0001-4bbb-aaee-338e368af6fa", "MbnApi.MBN_VOICE_CLASS")]
    public enum MBN_VOICE_CLASS
    {
        MBN_VOICE_CLASS_NONE = 0,
        MBN_VOICE_CLASS_NO_VOICE = 1,
        MBN_VOICE_CLASS_SEPARATE_VOICE_DATA = 2,
        MBN_VOICE_CLASS_SIMULTANEOUS_VOICE_DATA = 3
    }
}


/// \endcond
