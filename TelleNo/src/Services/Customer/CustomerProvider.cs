/*
 * Abstract contract for customer storage backends, which CustomerService loads through the
 * provider model. Subclasses supply add, update, delete, suspend and lookup operations. Both
 * AddCustomer overloads return an int, and IsActive is a settable flag that each implementation
 * stores itself.
 */
using System.Collections.Generic;
using System.Configuration.Provider;
using TelleNo.Models;

namespace TelleNo.Services.Customer
{
    public abstract class CustomerProvider : ProviderBase
    {
        public abstract int AddCustomer(TelleNo.Models.Customer customer);

        public abstract int AddCustomer(TelleNo.Models.Customer customer, string password);

        public abstract void UpdateCustomer(TelleNo.Models.Customer customer);

        public abstract void DeleteCustomer(TelleNo.Models.Customer customer);

        public abstract void SuspendCustomer(TelleNo.Models.Customer customer);

        public abstract TelleNo.Models.Customer GetCustomerById(int customerId);

        public abstract TelleNo.Models.Customer GetCustomerByUserName(string userName);

        public abstract List<TelleNo.Models.Customer> GetCustomers();

        public abstract bool IsActive { get; set; }
    }
}
