// A small working replacement for the SagePay .NET integration kit (outside code, not served).
// The gateway's reply to a Server protocol registration.
namespace SagePay.IntegrationKit.Messages
{
    public interface IServerPaymentResult
    {
        ResponseStatus Status { get; }
        string StatusDetail { get; }
        string VpsTxId { get; }
        string SecurityKey { get; }
        string NextUrl { get; }
    }

    internal class ServerPaymentResult : IServerPaymentResult
    {
        public ResponseStatus Status { get; set; }
        public string StatusDetail { get; set; }
        public string VpsTxId { get; set; }
        public string SecurityKey { get; set; }
        public string NextUrl { get; set; }
    }
}
