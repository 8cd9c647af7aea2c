/*
 * Groups the enum naming which payment gateway a PaymentGateway uses.
 */
namespace TelleNo.Models
{
    public class EcommerceEnums
    {
        public enum PaymentGatewaySource
        {
            Custom,
            PayPal,
            SagePay
        }
    }
}
