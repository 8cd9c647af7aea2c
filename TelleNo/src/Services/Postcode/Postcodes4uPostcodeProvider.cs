/*
 * Looks up UK addresses through a remote JSON web service and exposes them as the application's
 * Address model. Connection settings (url, key, username) are read lazily from the services
 * configuration section entry keyed by this provider's Name and cached in fields, so Initialize
 * must have run before any lookup. Each lookup appends an endpoint path to the url, builds a
 * URL-encoded query carrying the credentials, sends a blocking GET asking for JSON, and
 * deserializes the body with Json.NET into the private nested classes. A postcode search yields a
 * list of short summaries, and each summary's Id can then be passed to GetAddressById to fetch the
 * full record.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Xml.XPath;
using TelleNo.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using belvoVel.Services;
using belvoVel.Services.Logging;

namespace TelleNo.Services.Postcode
{
    using Address = TelleNo.Models.Address;
    /// <summary>
    /// Concrete PostcodeProvider; the instance is created through the provider model, so Initialize
    /// supplies the Name that every settings getter uses as its lookup key.
    /// </summary>
    class Postcodes4uPostcodeProvider : PostcodeProvider
    {
        /// <summary>
        /// Empty string marks a setting as not loaded yet; if the configured value is itself empty
        /// or missing, the getter re-reads the configuration on every access.
        /// </summary>
        private string _key = "";
        private string _url = "";
        private string _username = "";

        #region Properties

        /// <summary>
        /// Plain auto-property; nothing in this class sets it, so its value depends entirely on
        /// outside assignment.
        /// </summary>
        public override bool IsActive { get; set; }

        #endregion Properties

        /// <summary>
        /// Throws ArgumentNullException for a null config, falls back to a default name when none
        /// is given, and fills in a description before handing both to ProviderBase.Initialize,
        /// which stores Name for the settings getters.
        /// </summary>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // Verify that config isn't null
            if (config == null)
                throw new ArgumentNullException("config");

            // Assign the provider a default name if it doesn't have one
            if (String.IsNullOrEmpty(name))
                name = "postcodes4uPostcodeProvider";

            if (String.IsNullOrEmpty(config["description"]))
            {
                // Remove comes first because NameValueCollection.Add appends to an existing key
                // instead of replacing it, so a present-but-empty description would otherwise end
                // up holding two values.
                config.Remove("description");
                config.Add("description", "Postcodes4u Postcode Provider");
            }

            // Call the base class's Initialize method
            base.Initialize(name, config);
        }

        /// <summary>
        /// The value is used as a raw prefix with no separator inserted, so it must end in a slash:
        /// a configured "base/" gives "base/bypostcode/json", while "base" would give
        /// "basebypostcode/json".
        /// </summary>
        public string url
        {
            get
            {
                if (String.IsNullOrEmpty(_url))
                {
                    var section = ProviderUtils.GetServiceSection();

                    _url = section.PostcodeProviders[Name].Parameters["url"];
                }
                return _url;
            }
        }


        /// <summary>
        /// Same lazy pattern as url, reading the "key" parameter; the value is sent URL-encoded in
        /// every request's query string.
        /// </summary>
        public string key
        {
            get
            {
                if (String.IsNullOrEmpty(_key))
                {
                    var section = ProviderUtils.GetServiceSection();

                    _key = section.PostcodeProviders[Name].Parameters["key"];
                }
                return _key;
            }
        }

        /// <summary>
        /// Same lazy pattern as url, reading the "username" parameter, which is sent alongside key
        /// on every call.
        /// </summary>
        public string username
        {
            get
            {
                if (String.IsNullOrEmpty(_username))
                {
                    var section = ProviderUtils.GetServiceSection();

                    _username = section.PostcodeProviders[Name].Parameters["username"];
                }
                return _username;
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the HTTP status is not a success or the body
        /// carries no Summaries; otherwise yields one Address per summary, in the order the service
        /// returned them.
        /// </summary>
        public override IEnumerable<Address> GetAddressListFromPostcode(string postcode)
        {
            var addresses = new List<Address>();

            var u = url;
            // Endpoint for a postcode search; GetAddressById uses "byid/json" with the same query
            // layout.
            u += "bypostcode/json";
            var q = "";
            // Every value is URL-encoded, so a postcode such as "AB1 2CD" is sent as "AB1+2CD" and
            // characters like & in a key cannot break the query.
            q += "?username=" + HttpUtility.UrlEncode(username);
            q += "&key=" + HttpUtility.UrlEncode(key);
            q += "&postcode=" + HttpUtility.UrlEncode(postcode);

            using (var httpClient = new HttpClient())
            {
                // The full endpoint is the base address and only the query string is passed to
                // GetAsync; a relative reference starting with "?" keeps the base path and
                // replaces just the query.
                httpClient.BaseAddress = new Uri(u);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // .Result blocks the calling thread until the response arrives, bounded only by
                // HttpClient's default timeout since none is set here.
                HttpResponseMessage response = httpClient.GetAsync(q).Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    var adrSums = JsonConvert.DeserializeObject<addressSummaries>(resultString);
                    // Summaries stays null when the JSON has no matching property, which covers
                    // error payloads; the raw body and the entered postcode are logged so the
                    // reply can be inspected.
                    if (adrSums.Summaries == null)
                    {
                        LoggingService.Log("Postcodes4u", DateTime.Now, "The Postcodes4u server responded with : " + resultString + " Postcode Entered: " + postcode, "Postcodes4uPostcodeProvider");
                        return addresses;
                    }
                    foreach (var addr in adrSums.Summaries)
                    {
                        // Only street and place are carried over; City, ZipCode and the other
                        // Address fields stay at their defaults until the chosen Id is resolved
                        // through GetAddressById.
                        addresses.Add(new Address() { Address1 = addr.StreetAddress, Address2 = addr.Place, AddressID = addr.Id });
                    }
                }
            }

            return addresses;
        }

        /// <summary>
        /// Returns null both for a non-success status and for a body without an "address" object,
        /// so callers must check for null; on success only Address1, City, CountyState, Country and
        /// ZipCode are filled.
        /// </summary>
        public override Address GetAddressById(string addressId)
        {
            var address = new Address();

            var u = url;
            u += "byid/json";
            var q = "";
            q += "?username=" + HttpUtility.UrlEncode(username);
            q += "&key=" + HttpUtility.UrlEncode(key);
            q += "&id=" + HttpUtility.UrlEncode(addressId);

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(u);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = httpClient.GetAsync(q).Result;
                if (response.IsSuccessStatusCode)
                {
                    var resultString = response.Content.ReadAsStringAsync().Result;
                    var adrs = JsonConvert.DeserializeObject<addressObject>(resultString);
                    // An absent or null "address" property in the JSON leaves this null, which is
                    // treated the same as a failed request.
                    if (adrs.address == null) return null;
                    address.Address1 = adrs.address.Line1;
                    address.City = adrs.address.PostTown;
                    address.CountyState = adrs.address.County;
                    // Country is a fixed constant, not taken from the response's CountryName.
                    address.Country = "UK";
                    address.ZipCode = adrs.address.Postcode;
                }
                else return null;
            }

            return address;
        }

        #region data_structures

        /// <summary>
        /// Shape of the postcode search reply: a JSON object whose "Summaries" property is an
        /// array; Json.NET matches property names without regard to case.
        /// </summary>
        private class addressSummaries
        {
            private List<addressSummary> _summaries;

            public List<addressSummary> Summaries
            {
                get { return _summaries; }
                set { _summaries = value; }
            }
        }

        /// <summary>
        /// One entry of the search reply; Id must be a JSON number that fits in int, otherwise
        /// DeserializeObject throws and the exception leaves the calling method.
        /// </summary>
        private class addressSummary
        {
            private int _id;
            private string _streetAddress;
            private string _place;

            public int Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public string StreetAddress
            {
                get { return _streetAddress; }
                set { _streetAddress = value; }
            }

            public string Place
            {
                get { return _place; }
                set { _place = value; }
            }
        }

        /// <summary>
        /// Wrapper for the by-id reply, whose full record sits under an "address" property; the
        /// lowercase property name still binds because Json.NET matching is case-insensitive.
        /// </summary>
        private class addressObject
        {
            private fullAddress _address;

            public fullAddress address
            {
                get { return _address; }
                set {_address = value;}
            }
        }

        /// <summary>
        /// Full address record returned by the by-id endpoint; GetAddressById reads only Line1,
        /// PostTown, County and Postcode, and the remaining properties are filled by
        /// deserialization but never read in this class.
        /// </summary>
        private class fullAddress
        {
            private int _addressIdField;

            private string _administrativeCountyField;

            private string _barcodeField;

            private string _buildingNameField;

            private string _buildingNumberField;

            private string _companyField;

            private string _countryNameField;

            private string _countyField;

            private string _deliveryPointSuffixField;

            private string _departmentField;

            private string _dependentLocalityField;

            private string _doubleDependentLocalityField;

            private string _eastingField;

            private string _latitudeField;

            private string _latitudeShortField;

            private string _line1Field;

            private string _line2Field;

            private string _line3Field;

            private string _line4Field;

            private string _line5Field;

            private string _longitudeField;

            private string _longitudeShortField;

            private string _northingField;

            private string _poboxField;

            private string _postTownField;

            private string _postalCountyField;

            private string _postcodeField;

            private string _primaryStreetField;

            private string _primaryStreetNameField;

            private string _primaryStreetTypeField;

            private string _secondaryStreetField;

            private string _secondaryStreetNameField;

            private string _secondaryStreetTypeField;

            private string _subBuildingField;

            private string _traditionalCountyField;

            private string _typeField;

            /// <summary>
            /// Integer like addressSummary.Id, so a non-numeric value in the reply also makes
            /// deserialization throw.
            /// </summary>
            public int AddressId
            {
                get
                {
                    return this._addressIdField;
                }
                set
                {
                    this._addressIdField = value;
                }
            }

            public string AdministrativeCounty
            {
                get
                {
                    return this._administrativeCountyField;
                }
                set
                {
                    this._administrativeCountyField = value;
                }
            }

            public string Barcode
            {
                get
                {
                    return this._barcodeField;
                }
                set
                {
                    this._barcodeField = value;
                }
            }

            public string BuildingName
            {
                get
                {
                    return this._buildingNameField;
                }
                set
                {
                    this._buildingNameField = value;
                }
            }

            public string BuildingNumber
            {
                get
                {
                    return this._buildingNumberField;
                }
                set
                {
                    this._buildingNumberField = value;
                }
            }

            public string Company
            {
                get
                {
                    return this._companyField;
                }
                set
                {
                    this._companyField = value;
                }
            }

            public string CountryName
            {
                get
                {
                    return this._countryNameField;
                }
                set
                {
                    this._countryNameField = value;
                }
            }

            /// <summary>
            /// This is the county copied into CountyState; AdministrativeCounty, PostalCounty and
            /// TraditionalCounty are deserialized but never used.
            /// </summary>
            public string County
            {
                get
                {
                    return this._countyField;
                }
                set
                {
                    this._countyField = value;
                }
            }

            public string DeliveryPointSuffix
            {
                get
                {
                    return this._deliveryPointSuffixField;
                }
                set
                {
                    this._deliveryPointSuffixField = value;
                }
            }

            public string Department
            {
                get
                {
                    return this._departmentField;
                }
                set
                {
                    this._departmentField = value;
                }
            }

            public string DependentLocality
            {
                get
                {
                    return this._dependentLocalityField;
                }
                set
                {
                    this._dependentLocalityField = value;
                }
            }

            public string DoubleDependentLocality
            {
                get
                {
                    return this._doubleDependentLocalityField;
                }
                set
                {
                    this._doubleDependentLocalityField = value;
                }
            }

            public string Easting
            {
                get
                {
                    return this._eastingField;
                }
                set
                {
                    this._eastingField = value;
                }
            }

            /// <summary>
            /// Coordinates are kept as strings, so no numeric parsing or range check happens during
            /// deserialization.
            /// </summary>
            public string Latitude
            {
                get
                {
                    return this._latitudeField;
                }
                set
                {
                    this._latitudeField = value;
                }
            }

            public string LatitudeShort
            {
                get
                {
                    return this._latitudeShortField;
                }
                set
                {
                    this._latitudeShortField = value;
                }
            }

            /// <summary>
            /// Only Line1 becomes Address1; Line2 to Line5 are dropped, so multi-line addresses
            /// keep only their first line.
            /// </summary>
            public string Line1
            {
                get
                {
                    return this._line1Field;
                }
                set
                {
                    this._line1Field = value;
                }
            }

            public string Line2
            {
                get
                {
                    return this._line2Field;
                }
                set
                {
                    this._line2Field = value;
                }
            }

            public string Line3
            {
                get
                {
                    return this._line3Field;
                }
                set
                {
                    this._line3Field = value;
                }
            }

            public string Line4
            {
                get
                {
                    return this._line4Field;
                }
                set
                {
                    this._line4Field = value;
                }
            }

            public string Line5
            {
                get
                {
                    return this._line5Field;
                }
                set
                {
                    this._line5Field = value;
                }
            }

            public string Longitude
            {
                get
                {
                    return this._longitudeField;
                }
                set
                {
                    this._longitudeField = value;
                }
            }

            public string LongitudeShort
            {
                get
                {
                    return this._longitudeShortField;
                }
                set
                {
                    this._longitudeShortField = value;
                }
            }

            public string Northing
            {
                get
                {
                    return this._northingField;
                }
                set
                {
                    this._northingField = value;
                }
            }

            public string Pobox
            {
                get
                {
                    return this._poboxField;
                }
                set
                {
                    this._poboxField = value;
                }
            }

            /// <summary>
            /// Mapped to Address.City in GetAddressById.
            /// </summary>
            public string PostTown
            {
                get
                {
                    return this._postTownField;
                }
                set
                {
                    this._postTownField = value;
                }
            }

            public string PostalCounty
            {
                get
                {
                    return this._postalCountyField;
                }
                set
                {
                    this._postalCountyField = value;
                }
            }

            /// <summary>
            /// Copied to Address.ZipCode exactly as the service formats it, with no normalisation.
            /// </summary>
            public string Postcode
            {
                get
                {
                    return this._postcodeField;
                }
                set
                {
                    this._postcodeField = value;
                }
            }

            public string PrimaryStreet
            {
                get
                {
                    return this._primaryStreetField;
                }
                set
                {
                    this._primaryStreetField = value;
                }
            }

            public string PrimaryStreetName
            {
                get
                {
                    return this._primaryStreetNameField;
                }
                set
                {
                    this._primaryStreetNameField = value;
                }
            }

            public string PrimaryStreetType
            {
                get
                {
                    return this._primaryStreetTypeField;
                }
                set
                {
                    this._primaryStreetTypeField = value;
                }
            }

            public string SecondaryStreet
            {
                get
                {
                    return this._secondaryStreetField;
                }
                set
                {
                    this._secondaryStreetField = value;
                }
            }

            public string SecondaryStreetName
            {
                get
                {
                    return this._secondaryStreetNameField;
                }
                set
                {
                    this._secondaryStreetNameField = value;
                }
            }

            public string SecondaryStreetType
            {
                get
                {
                    return this._secondaryStreetTypeField;
                }
                set
                {
                    this._secondaryStreetTypeField = value;
                }
            }

            public string SubBuilding
            {
                get
                {
                    return this._subBuildingField;
                }
                set
                {
                    this._subBuildingField = value;
                }
            }

            public string TraditionalCounty
            {
                get
                {
                    return this._traditionalCountyField;
                }
                set
                {
                    this._traditionalCountyField = value;
                }
            }

            /// <summary>
            /// Deserialized from the reply's "Type" property and not used elsewhere in this class.
            /// </summary>
            public string Type
            {
                get
                {
                    return this._typeField;
                }
                set
                {
                    this._typeField = value;
                }
            }
        }


        #endregion
    }
}
