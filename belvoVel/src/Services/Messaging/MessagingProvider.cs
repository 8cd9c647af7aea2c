using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web;


namespace belvoVel.Services.Messaging
{
    /// <summary>
    /// Messaging Provider is an abstract class of all the providers that are defined
    /// to send messages. All the messaging providers should inherit from this class
    /// </summary>
    public abstract class MessagingProvider : ProviderBase
    {
            /// <summary>
            /// The provider returns a string result for the given recipient, the email type and the
            /// template values.
            /// </summary>
            public abstract string sendMessage(string recipient, string emailtype, Dictionary<string, string> dictionary); 

            public abstract bool IsActive { get; set; } 
        
    }
}
