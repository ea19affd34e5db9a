/*
 * Memberless filter type taken by the organisation list query.
 */
namespace DraneTra.ClientLibrary.API.v0
{
    public class OrganisationRequestFilter
    {
    }
}
