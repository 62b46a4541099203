namespace RenbeLia
{
    /// <summary>
    /// Result of the MBN and QMI calls. NONE (0) is success; Invoke methods return it as int.
    /// </summary>
    public enum ENUM_ERROR_REASON
    {
        NONE = 0,
        ERR_NULL_POINT,
        ERR_TRY_CATCH_EXCEPTION,
        ERR_HAS_ALREADY_EXISTED,
        ERR_RUNNING,
        ERR_PARAMETER,
        ERR_NOT_READY,
        ERR_QMI_ERROR,
    }

    /// <summary>
    /// The callbacks that the event classes forward.
    /// </summary>
    public enum ENUM_CALLBACK
    {
        MODULE_INSERT,
        MODULE_REMOVE,
        CONNECT_COMPLETE,
        DISCONNECT_COMPLETE,
        CONNECT_STATE_CHANGE,
        READY_STATE_CHANGE,
        SCAN_NETWORK_COMPLETE,
        SET_REGISTER_MODE_COMPLETE,
        OPEN_COMMAND_SESSION_COMPLETE,
        SET_COMMAND_COMPLETE,
    }
}
