/*
 * Declares managed views of the Windows Mobile Broadband COM interfaces and the standard OLE
 * connection-point interfaces, so the program can call native broadband objects and receive their
 * callbacks. Calls such as Connect, Disconnect, ScanNetwork and the device-service session methods
 * hand back a requestID through an out parameter. The completion callbacks on the events
 * interfaces take a requestID and an HRESULT status, which lets a caller pair each result with the
 * request that caused it. A caller receives callbacks by asking
 * IConnectionPointContainer.FindConnectionPoint for the events interface's Guid, then passing a
 * sink object that implements that interface to IConnectionPoint.Advise. Device services are
 * reached through a chain: the manager yields a context for a network interface ID, the context
 * yields a service for a service ID, and the service issues commands inside a command session.
 */
namespace MbnApi {
#pragma warning disable 1591

	/// <summary>
	/// Standard OLE connection point. The Guid is the fixed native IID and must not change.
	/// InterfaceType(1) is ComInterfaceType.InterfaceIsIUnknown, so calls go through the vtable and
	/// not IDispatch, and the declared member order follows the native method order.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("B196B286-BAB4-101A-B69C-00AA00341D07")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IConnectionPoint
	{
		/// <summary>
		/// pUnkSink is marshaled as a bare IUnknown, so any managed object can be passed. The
		/// native side queries it for the events interface this point was found for, and if that
		/// query fails the call fails and surfaces here as an exception. The cookie names this one
		/// registration.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void Advise([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnkSink, out uint pdwCookie);
	}

	/// <summary>
	/// Standard OLE container interface; a native broadband object cast to it exposes a connection
	/// point for each events interface it can raise.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("B196B284-BAB4-101A-B69C-00AA00341D07")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IConnectionPointContainer
	{
		/// <summary>
		/// riid is passed by ref because the native method takes a GUID pointer, so it needs a
		/// local variable. Pass the Guid of the events interface to subscribe to, such as
		/// typeof(IMbnConnectionEvents).GUID, then call Advise on the returned point.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void FindConnectionPoint([global::System.Runtime.InteropServices.In] ref global::System.Guid riid, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] out global::MbnApi.IConnectionPoint ppCP);
	}

	/// <summary>
	/// One data connection; instances come from IMbnConnectionManager.GetConnections and are handed
	/// back as the first argument of every IMbnConnectionEvents callback.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-200D-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnConnection
	{
		/// <summary>
		/// DispId only matters to late-bound callers; with an IUnknown-based interface the getter
		/// is reached by its vtable position.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5377)]
		string InterfaceID
		{
			// The native getter returns a BSTR, which the marshaler turns into a managed string
			// and frees.
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// strProfile is marshaled as a null-terminated UTF-16 string (LPWStr), not a BSTR. The
		/// returned requestID is the value OnConnectComplete later reports for this attempt.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void Connect([global::System.Runtime.InteropServices.In] global::MbnApi.MBN_CONNECTION_MODE connectionMode, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string strProfile, out uint requestID);

		/// <summary>
		/// Takes no input; the out requestID matches the one later reported by
		/// OnDisconnectComplete.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void Disconnect(out uint requestID);

		/// <summary>
		/// Returns the state and profile name directly through two out values instead of a
		/// callback; ProfileName arrives as a BSTR.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void GetConnectionState(out global::MbnApi.MBN_ACTIVATION_STATE ConnectionState, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string ProfileName);
	}

	/// <summary>
	/// Callback interface: the native side calls these methods on a sink registered through
	/// IConnectionPoint.Advise on the point found with this Guid. Its method order must match the
	/// native vtable, or callbacks land in the wrong method.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-200E-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnConnectionEvents
	{
		/// <summary>
		/// status is an HRESULT kept as an int by MarshalAs(Error), so a failure code arrives as a
		/// value and is not thrown. requestID comes before status here, the reverse of
		/// IMbnDeviceServicesEvents.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnConnectComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnConnection newConnection, [global::System.Runtime.InteropServices.In] uint requestID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status);

		/// <summary>
		/// Completion for Disconnect, with the same pairing of requestID and HRESULT status as
		/// OnConnectComplete.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnDisconnectComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnConnection newConnection, [global::System.Runtime.InteropServices.In] uint requestID, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status);

		/// <summary>
		/// Carries only the connection, with no requestID or status; GetConnectionState reads the
		/// state it reports.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnConnectStateChange([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnConnection newConnection);

		/// <summary>
		/// Also carries only the connection object.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnVoiceCallStateChange([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnConnection newConnection);
	}

	/// <summary>
	/// Lists the connection objects known to the native manager.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnConnectionManager
	{
		/// <summary>
		/// The native SAFEARRAY holds IUnknown pointers with user-defined subtype IMbnConnection.
		/// The result is typed as System.Array, so each element is read with GetValue and cast to
		/// IMbnConnection.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = global::System.Runtime.InteropServices.VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(global::MbnApi.IMbnConnection))]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::System.Array GetConnections();
	}

	/// <summary>
	/// One stored connection profile. The getter and setter below use different string marshaling.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-2010-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnConnectionProfile
	{
		/// <summary>
		/// Returns the profile data as a BSTR that the marshaler converts to a string.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		string GetProfileXmlData();

		/// <summary>
		/// strProfile goes out as an LPWStr, not a BSTR like the getter above, so a null-terminated
		/// UTF-16 copy is passed to the native side.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void UpdateProfile([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string strProfile);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void Delete();
	}

	/// <summary>
	/// Profile lookups here are scoped to an IMbnInterface that is passed in, so the same name can
	/// be looked up per interface.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-200F-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnConnectionProfileManager
	{
		/// <summary>
		/// Returns a SAFEARRAY of IUnknown elements with subtype IMbnConnectionProfile for the
		/// given interface; cast each element after GetValue.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = global::System.Runtime.InteropServices.VarEnum.VT_UNKNOWN, SafeArrayUserDefinedSubType = typeof(global::MbnApi.IMbnConnectionProfile))]
		global::System.Array GetConnectionProfiles([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnInterface mbnInterface);

		/// <summary>
		/// Looks up a single profile by name for the given interface; ProfileName is marshaled as
		/// LPWStr.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.IMbnConnectionProfile GetConnectionProfile([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnInterface mbnInterface, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string ProfileName);

		/// <summary>
		/// Takes only the profile text, with no IMbnInterface argument, unlike the two lookups
		/// above.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void CreateConnectionProfile([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPWStr)] string xmlProfile);
	}

	/// <summary>
	/// One device service, obtained from IMbnDeviceServicesContext.GetDeviceService. Each call
	/// returns a requestID, and the outcome is reported by the matching IMbnDeviceServicesEvents
	/// callback.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("B3BB9A71-DC70-4BE9-A4DA-7886AE8B191B")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnDeviceService
	{
		/// <summary>
		/// The outcome is reported by OnOpenCommandSessionComplete with this requestID.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OpenCommandSession(out uint requestID);

		/// <summary>
		/// The outcome is reported by OnCloseCommandSessionComplete with this requestID.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void CloseCommandSession(out uint requestID);

		/// <summary>
		/// commandID and the deviceServiceData array go to the native side. The reply arrives in
		/// OnSetCommandComplete, which carries this requestID plus a responseID and its own data
		/// array.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void SetCommand([global::System.Runtime.InteropServices.In] uint commandID, [global::System.Runtime.InteropServices.In] global::System.Array deviceServiceData, out uint requestID);

		/// <summary>
		/// As on IMbnConnection, DispId is unused by vtable calls; the ID comes back as a BSTR.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(8224)]
		string InterfaceID
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Exposed as an int, not a bool, so callers test its value themselves.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(8226)]
		int IsCommandSessionOpen
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}
	}

	/// <summary>
	/// Obtained from IMbnDeviceServicesManager.GetDeviceServicesContext for one network interface
	/// ID; it hands out device services by ID.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("FC5AC347-1592-4068-80BB-6A57580150D8")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnDeviceServicesContext
	{
		/// <summary>
		/// DeviceServiceID is marshaled as a BSTR; the returned object is the service used for
		/// sessions and commands.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.IMbnDeviceService GetDeviceService([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string DeviceServiceID);
	}

	/// <summary>
	/// Callback interface for device services, registered through a connection point like
	/// IMbnConnectionEvents. Most methods carry an HRESULT status followed by a requestID, in the
	/// reverse order of the connection callbacks, so arguments must not be swapped when
	/// implementing it.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("0A900C19-6824-4E97-B76E-CF239D0CA642")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnDeviceServicesEvents
	{
		/// <summary>
		/// commandIDList arrives as a System.Array; status is an HRESULT kept as an int.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnQuerySupportedCommandsComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In] global::System.Array commandIDList, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnOpenCommandSessionComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnCloseCommandSessionComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		/// <summary>
		/// The completion for SetCommand. deviceServiceData carries the device's reply as a
		/// System.Array, and QMI_RESP_FORMAT.parser in this program accepts it only when it is a
		/// byte[].
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnSetCommandComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In] uint responseID, [global::System.Runtime.InteropServices.In] global::System.Array deviceServiceData, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		/// <summary>
		/// Same argument shape as OnSetCommandComplete: responseID, reply data, HRESULT status,
		/// then requestID.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnQueryCommandComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In] uint responseID, [global::System.Runtime.InteropServices.In] global::System.Array deviceServiceData, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		/// <summary>
		/// Unsolicited: carries an eventID and data but no requestID or status, so it cannot be
		/// paired with a request.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnEventNotification([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In] uint eventID, [global::System.Runtime.InteropServices.In] global::System.Array deviceServiceData);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnOpenDataSessionComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnCloseDataSessionComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnWriteDataComplete([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Error)] int status, [global::System.Runtime.InteropServices.In] uint requestID);

		/// <summary>
		/// Also unsolicited: carries only the service and a data array.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnReadData([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::MbnApi.IMbnDeviceService deviceService, [global::System.Runtime.InteropServices.In] global::System.Array deviceServiceData);

		/// <summary>
		/// Identifies the interface by its ID string rather than by a device-service object; the
		/// state is an MBN_DEVICE_SERVICES_INTERFACE_STATE value.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void OnInterfaceStateChange([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string InterfaceID, [global::System.Runtime.InteropServices.In] global::MbnApi.MBN_DEVICE_SERVICES_INTERFACE_STATE stateChange);
	}

	/// <summary>
	/// Entry point of the device-services chain.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("20A26258-6811-4478-AC1D-13324E45E41C")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnDeviceServicesManager
	{
		/// <summary>
		/// networkInterfaceID is marshaled as a BSTR; the returned context is used to look up
		/// services by ID.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.IMbnDeviceServicesContext GetDeviceServicesContext([global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string networkInterfaceID);
	}

	/// <summary>
	/// One mobile broadband interface; this object is the argument the profile-manager lookups
	/// take.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-2001-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.InterfaceType(1)]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IMbnInterface
	{
		[global::System.Runtime.InteropServices.DispId(5134)]
		string InterfaceID
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Returns MBN_INTERFACE_CAPS by value as the method result.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.MBN_INTERFACE_CAPS GetInterfaceCapability();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.IMbnSubscriberInformation GetSubscriberInformation();

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.MBN_READY_STATE GetReadyState();

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::MbnApi.MBN_PROVIDER GetHomeProvider();

		/// <summary>
		/// The SAFEARRAY holds MBN_PROVIDER records (VT_RECORD), not interface pointers, so each
		/// element is read as that struct. age is returned through an out parameter alongside the
		/// array.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = global::System.Runtime.InteropServices.VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(global::MbnApi.MBN_PROVIDER))]
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		global::System.Array GetVisibleProviders(out uint age);

		/// <summary>
		/// Returns only a requestID; the scan result is not part of this call's return.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void ScanNetwork(out uint requestID);
	}

#pragma warning restore 1591
}
