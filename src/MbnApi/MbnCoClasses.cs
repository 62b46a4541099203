namespace MbnApi {
#pragma warning disable 1591

	/// <summary>
	/// The creatable classes of the mobile-broadband API. `new MbnInterfaceManager()` creates the
	/// CoClass; on Windows that is the COM object, here the stand-in of stubs/MbnApi.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-201B-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.CoClass(typeof(global::MbnApi.MbnInterfaceManagerClass))]
	public interface MbnInterfaceManager : global::MbnApi.IMbnInterfaceManager
	{
	}

	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-201D-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.CoClass(typeof(global::MbnApi.MbnConnectionManagerClass))]
	public interface MbnConnectionManager : global::MbnApi.IMbnConnectionManager
	{
	}

	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DCBBBAB6-200F-4BBB-AAEE-338E368AF6FA")]
	[global::System.Runtime.InteropServices.CoClass(typeof(global::MbnApi.MbnConnectionProfileManagerClass))]
	public interface MbnConnectionProfileManager : global::MbnApi.IMbnConnectionProfileManager
	{
	}

	/// <summary>
	/// Program creates this manager and hands it to the QMI task and the device-services event
	/// sink, so QMI traffic goes through it.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("20A26258-6811-4478-AC1D-13324E45E41C")]
	[global::System.Runtime.InteropServices.CoClass(typeof(global::MbnApi.MbnDeviceServicesManagerClass))]
	public interface MbnDeviceServicesManager : global::MbnApi.IMbnDeviceServicesManager
	{
	}

#pragma warning restore 1591
}
