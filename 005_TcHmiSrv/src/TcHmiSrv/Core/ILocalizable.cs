/*
 * Localizable content: a settable name plus read-only domain, parameters, value type and severity.
 */
namespace TcHmiSrv.Core
{
    public interface ILocalizable
    {
        // MARK: Properties
        string Name { get; set; }

        string Domain { get; }

        Value Parameters { get; }

        ValueType Type { get; }

        Severity Severity { get; }
    }
}
