/*
 * Four-member enum, None through HideInEngineering, numbered 0 to 3.
 */
namespace TcHmiSrv.Core.Tools.StaticSymbols
{
    public enum Visibility
    {
        // MARK: Values
        None,
        AlwaysShow,
        AlwaysHide,
        HideInEngineering
    }
}
