/*
 * Maps the shop's Customer model onto CMS site members. Registration goes through the membership
 * helper, while reading and updating go through the member service. Profile data lives in member
 * properties with the aliases telephone, mobile, firstname and lastname, so AddCustomer,
 * GetCustomerByUserName and UpdateCustomer must keep those aliases in step. Members are found by
 * user name in all three, so the user name is the key that links a Customer to its member.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Security;
using TelleNo.Models;
using belvoVel.Models;
using belvoVel.Services.Logging;
using Umbraco.Core;
using Umbraco.Web;
using Umbraco.Web.Security;
using Umbraco.Web.Models;
using belvoVel.Services;
using belvoVel.Config;

namespace TelleNo.Umbraco.Services.Customer
{
    internal class UmbracoCustomerProvider : TelleNo.Services.Customer.CustomerProvider
    {
        #region elvavelCommerce.Services.Customer.CustomerProvider Implementation

        /// <summary>
        /// Registers a site member and then adds the Customer role and profile properties; returns
        /// the new member's id, or 0 when the member was not created.
        /// </summary>
        public override int AddCustomer(TelleNo.Models.Customer customer, string password)
        {
            // The helper is built from the current Umbraco context, so AddCustomer only works
            // while a request context exists.
            MembershipHelper _membershipHelper = new MembershipHelper(UmbracoContext.Current);
            RegisterModel _model = _membershipHelper.CreateRegistrationModel();
            MembershipCreateStatus _status;

            _model.Username = customer.UserName;
            _model.Email = customer.Email;
            _model.Password = password;
            _model.UsernameIsEmail = false;
            // The display name joins first and last name with one space; with an empty LastName
            // the name ends in a trailing space.
            _model.Name = customer.FirstName + " " + customer.LastName;

            // On any status other than Success, the role and properties are skipped and 0 is
            // returned.
            MembershipUser _usr = _membershipHelper.RegisterMember(_model, out _status, true);

            //  Assign Role and add custom Properties
            if (_status == MembershipCreateStatus.Success)
            {
                // The new member is fetched again through the member service by user name, because
                // the role and the custom properties are set on that member entity and not on the
                // returned MembershipUser.
                var _ms = global::Umbraco.Core.ApplicationContext.Current.Services.MemberService;

                var _entity = _ms.GetByUsername(_usr.UserName);
                _ms.AssignRole(_entity.Id, "Customer");

                _entity.SetValue("telephone", customer.Telephone);
                _entity.SetValue("mobile", customer.Mobile);
                _entity.SetValue("firstname", customer.FirstName);
                _entity.SetValue("lastname", customer.LastName);
                // The four SetValue calls are stored by this Save, and the id returned is that of
                // the saved member entity.
                _ms.Save(_entity);
                return _entity.Id;
            }
           
            return 0;
        }

        public override int AddCustomer(TelleNo.Models.Customer customer)
        {
            throw new NotImplementedException();
        }

        public override void DeleteCustomer(TelleNo.Models.Customer customer)
        {
            throw new NotImplementedException();
        }

        public override TelleNo.Models.Customer GetCustomerById(int customerId)
        {
            throw new NotImplementedException();
        }

        public override TelleNo.Models.Customer GetCustomerByUserName(string userName)
        {
            // These start as empty strings, so a member property that is missing or null reaches
            // the customer as "" and never as null.
            string _telephone = "";
            string _mobile = "";
            string _firstname = "";
            string _lastname = "";
            string _resetguid = "";

            var ms = global::Umbraco.Core.ApplicationContext.Current.Services.MemberService;
            var _mbr = ms.GetByUsername(userName);
            Models.Customer cust = new Models.Customer();
            
            // An unknown user name gives null rather than an empty customer, and the Customer
            // built above is dropped.
            if (_mbr == null)
            { return null; }

            // Each property is converted with ToString only after a null check on the same alias;
            // the other four reads below follow the same pattern.
            if (_mbr.GetValue("telephone") != null)
            { _telephone = _mbr.GetValue("telephone").ToString(); }

            if (_mbr.GetValue("mobile") != null)
            { _mobile = _mbr.GetValue("mobile").ToString(); }

            if(_mbr.GetValue("firstname") != null)
            { _firstname = _mbr.GetValue("firstname").ToString(); }

            if(_mbr.GetValue("lastname") != null)
            { _lastname = _mbr.GetValue("lastname").ToString(); }

            if (_mbr.GetValue("resetguid") != null)
            { _resetguid =  _mbr.GetValue("resetguid").ToString(); }
            

            // The reset guid goes into the attributes under the key "resetGuid", not the member
            // alias "resetguid", and only when the member has asked for one, so an empty token
            // never matches.
            DataTypeAttributes dt = new DataTypeAttributes();
            if (_resetguid != "")
            { dt.Add("resetGuid", _resetguid); }

            cust.Telephone = _telephone;
            cust.Mobile = _mobile;
            cust.FirstName = _firstname;
            cust.LastName = _lastname;
            // Email and UserName come from the member's built-in fields, not from custom
            // properties.
            cust.Email = _mbr.Email;
            cust.UserName = _mbr.Username;
            cust.Attributes = dt;
            
            
            return cust;
        }

        public override List<TelleNo.Models.Customer> GetCustomers()
        {
            throw new NotImplementedException();
        }

        public override bool IsActive
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public override void SuspendCustomer(TelleNo.Models.Customer customer)
        {
            throw new NotImplementedException();
        }

        public override void UpdateCustomer(TelleNo.Models.Customer customer)
        {
            var ms = global::Umbraco.Core.ApplicationContext.Current.Services.MemberService;
            // Only the four profile properties are written back; email, user name and password on
            // the member are left as they are.
            var _mbr = ms.GetByUsername(customer.UserName);
            if (_mbr != null)
            {
                _mbr.SetValue("telephone", customer.Telephone);
                _mbr.SetValue("mobile", customer.Mobile);
                _mbr.SetValue("firstname", customer.FirstName);
                _mbr.SetValue("lastname", customer.LastName);
                ms.Save(_mbr);
            }
            else
            {
                // When no member matches, nothing is saved and the call returns normally after
                // logging, so callers are not told of the miss.
                LoggingService.Log("Unable to find Member", DateTime.Now, "Member not found" + customer.UserName, "UmbracoCustomerProvider");
            }       
        }

        #endregion
    }
}
