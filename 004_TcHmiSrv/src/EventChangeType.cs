/*
 * Lists three event change kinds as fixed integers zero to two.
 */
namespace TcHmiSrv {

public enum EventChangeType {
  EventChangeType_Confirm = 0,
  EventChangeType_Active = 1,
  EcentChangeType_Remove = 2
}

}
