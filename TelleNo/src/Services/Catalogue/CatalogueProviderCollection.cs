/*
 * Holds providers by name using only what ProviderCollection supplies; it declares no members of
 * its own.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using belvoVel.Config;
using belvoVel.Models;

namespace TelleNo.Services.Catalogue
{
    public class CatalogueProviderCollection : System.Configuration.Provider.ProviderCollection
    {
    }
}
