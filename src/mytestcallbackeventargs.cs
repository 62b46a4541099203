/*
 * Event data carrying a callback_event value and an interfaceID string, both settable.
 */
using System;

namespace RenbeLia
{
  public class MyTestCallBackEventArgs : EventArgs
  {
    public ENUM_CALLBACK callback_event { get; set; }
    public string interfaceID { get; set; }
  }
}
