// A small working replacement for the SagePay .NET integration kit (outside code, not served).
// Enumerations of the Server protocol values the callers use.
namespace SagePay.IntegrationKit
{
    /// <summary>VPSProtocol value sent with a registration.</summary>
    public enum ProtocolVersion
    {
        v300
    }

    /// <summary>TxType value sent with a registration.</summary>
    public enum TransactionType
    {
        Payment,
        Deferred,
        Authenticate
    }

    /// <summary>Status of a Server protocol registration reply ("OK", "OK REPEATED", "MALFORMED", "INVALID", "ERROR").</summary>
    public enum ResponseStatus
    {
        Ok,
        OkRepeated,
        Malformed,
        Invalid,
        Error
    }
}
