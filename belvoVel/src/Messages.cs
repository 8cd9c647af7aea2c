/*
 * Central store of the error texts used when the messaging, work-flow and security services cannot
 * find or build their configured providers.
 */
namespace belvoVel
{
    public class Messages
    {
        #region Services/Messaging.cs

        /// <summary>
        /// Static but neither readonly nor const, so any code can overwrite these texts at runtime
        /// and every later reader sees the change.
        /// </summary>
        public static string MessagingConfigSectionNotFound = "Messaging configuration section could not be found";
        public static string MessagingProviderInstantiationError = "Messaging default provider could not be instantiated";
        public static string MessagingRequiredAttributesMissing = "Some of the required attributes of MessagingProvider are NULL";

        #endregion

        #region Services/WorkFlow.cs

        /// <summary>
        /// Each service follows the same three-part pattern: section missing, default provider not
        /// instantiable, and required provider attributes null.
        /// </summary>
        public static string WorkFlowConfigSectionNotFound = "WorkFlow configuration section could not be found";
        public static string WorkFlowProviderInstantiationError = "WorkFlow default provider could not be instantiated";
        public static string WorkFlowRequiredAttributesMissing = "Some of the required attributes of WorkFlowProvider are NULL";

        #endregion

        #region Services/Security.cs

        public static string SecurityConfigSectionNotFound = "Security configuration section could not be found";
        public static string SecurityProviderInstantiationError = "Security default provider could not be instantiated";
        public static string SecurityRequiredAttributesMissing = "Some of the required attributes of SecurityProvider are NULL";
        public static string DiscountRequiredAttributesMissing = "Some of the required attributes of Tax are NULL";
        #endregion

    }
}
