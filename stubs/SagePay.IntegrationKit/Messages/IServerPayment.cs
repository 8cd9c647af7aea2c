// A small working replacement for the SagePay .NET integration kit (outside code, not served).
// The Server protocol 3.00 transaction registration, with the fields the shop sets.
namespace SagePay.IntegrationKit.Messages
{
    public interface IServerPayment
    {
        ProtocolVersion VpsProtocol { get; set; }
        TransactionType TransactionType { get; set; }
        string Vendor { get; set; }
        string VendorTxCode { get; set; }
        decimal Amount { get; set; }
        string Currency { get; set; }
        string Description { get; set; }
        string NotificationUrl { get; set; }

        string BillingSurname { get; set; }
        string BillingFirstnames { get; set; }
        string BillingAddress1 { get; set; }
        string BillingCity { get; set; }
        string BillingPostCode { get; set; }
        string BillingCountry { get; set; }
        string BillingState { get; set; }

        string DeliverySurname { get; set; }
        string DeliveryFirstnames { get; set; }
        string DeliveryAddress1 { get; set; }
        string DeliveryCity { get; set; }
        string DeliveryPostCode { get; set; }
        string DeliveryCountry { get; set; }
        string DeliveryState { get; set; }

        string BasketXml { get; set; }
    }

    internal class ServerPayment : IServerPayment
    {
        public ProtocolVersion VpsProtocol { get; set; } = ProtocolVersion.v300;
        public TransactionType TransactionType { get; set; } = TransactionType.Payment;
        public string Vendor { get; set; }
        public string VendorTxCode { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public string NotificationUrl { get; set; }

        public string BillingSurname { get; set; }
        public string BillingFirstnames { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingCity { get; set; }
        public string BillingPostCode { get; set; }
        public string BillingCountry { get; set; }
        public string BillingState { get; set; }

        public string DeliverySurname { get; set; }
        public string DeliveryFirstnames { get; set; }
        public string DeliveryAddress1 { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryPostCode { get; set; }
        public string DeliveryCountry { get; set; }
        public string DeliveryState { get; set; }

        public string BasketXml { get; set; }
    }
}
