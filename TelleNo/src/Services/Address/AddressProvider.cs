using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using TelleNo.Models;

namespace TelleNo.Services.Address
{
    /// <summary>
    /// Base type for address back ends. AddressService creates each configured provider once
    /// through ProvidersHelper, which calls Initialize with the configured name; that name is the
    /// key used for lookups and for choosing the default provider. One cached instance serves every
    /// request, so implementations must cope with concurrent calls.
    /// </summary>
    public abstract class AddressProvider : ProviderBase
    {
        #region Properties

        /// <summary>
        /// Each implementation keeps its own flag. AddressService picks its default provider by
        /// name alone and never reads IsActive, so an inactive default still receives every call.
        /// </summary>
        public abstract Boolean IsActive { get; set; }

        #endregion

        #region Address

        /// <summary>
        /// Returns an address
        /// </summary>
        /// <param name="addressId"></param>
        /// <returns></returns>
        public abstract Models.Address GetAddress(Int32 addressId);

        /// <summary>
        /// Returns all addresses
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Models.Address> GetAllAddresses();

        /// <summary>
        /// Returns current customer addresses
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Models.Address> GetCurrentCustomerAddresses();

        /// <summary>
        /// Returns selected customer addresses
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public abstract IEnumerable<Models.Address> GetCustomerAddresses(Guid userId);

        /// <summary>
        /// Returns selected customer addresses
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public abstract IEnumerable<Models.Address> GetCustomerAddresses(String userName);

        /// <summary>
        /// Returns current customer default billing address
        /// </summary>
        /// <returns></returns>
        public abstract Models.Address GetCurrentCustomerDefaultBillingAddress();

        /// <summary>
        /// Returns current customer default shipping address
        /// </summary>
        /// <returns></returns>
        public abstract Models.Address GetCurrentCustomerDefaultShippingAddress();

        /// <summary>
        /// Create address
        /// </summary>
        /// <param name="isBillingDefault"></param>
        /// <param name="isShippingDefault"></param>
        /// <param name="userName"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="phone"></param>
        /// <param name="address1"></param>
        /// <param name="address2"></param>
        /// <param name="city"></param>
        /// <param name="countyState"></param>
        /// <param name="country"></param>
        /// <param name="zipCode"></param>
        /// <param name="createdOn"></param>
        /// <param name="createdBy"></param>
        /// <param name="modifiedOn"></param>
        /// <param name="modifiedBy"></param>
        /// <returns></returns>
        public abstract Models.Address CreateAddress(Boolean isBillingDefault, Boolean isShippingDefault, String userName, 
                                            String firstName, String lastName, String phone, String address1, String address2, 
                                            String city, String countyState, String country, 
                                            String zipCode, DateTime createdOn, String createdBy, DateTime modifiedOn, String modifiedBy);

        /// <summary>
        /// Create address using address object parameters
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public abstract Models.Address CreateAddress(Models.Address address);

        /// <summary>
        /// Delete Address
        /// </summary>
        /// <param name="address"></param>
        public abstract void DeleteAddress(Models.Address address);

        /// <summary>
        /// Delete address using addressId
        /// </summary>
        /// <param name="addressId"></param>
        public abstract void DeleteAddress(Int32 addressId);

        /// <summary>
        /// Update address
        /// </summary>
        /// <param name="address"></param>
        public abstract void UpdateAddress(Models.Address address);

        #endregion

    }
}
