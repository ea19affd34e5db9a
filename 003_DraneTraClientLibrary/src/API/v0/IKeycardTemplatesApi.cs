/*
 * Declares the client calls for an organisation's keycard templates: add, get one, list in pages,
 * update and delete. Each call takes the organisation id first and returns its outcome wrapped in
 * ApiRequestResult, and delete carries no payload.
 */
using System.Threading;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates;

namespace DraneTra.ClientLibrary.API.v0
{
	public interface IKeycardTemplatesApi
	{
		Task<ApiRequestResult<KeycardTemplateDto>> AddKeycardTemplateAsync(int organisationId, AddKeycardTemplateDto dto, CancellationToken cancellationToken = default);
		Task<ApiRequestResult> DeleteKeycardTemplateAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<KeycardTemplateDto>> GetKeycardTemplateAsync(int organisationId, int id, CancellationToken cancellationToken = default);
		/// <summary>
		/// Defaults ask for page index 1 with 100 templates per page and no ordering.
		/// </summary>
		Task<ApiRequestResult<PageDto<KeycardTemplateDto>>> GetKeycardTemplatesAsync(int organisationId, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, CancellationToken cancellationToken = default);
		/// <summary>
		/// Adds free-text search terms and a KeycardTemplateRequestFilter to the paging and
		/// ordering arguments of the overload above; both default to null.
		/// </summary>
		Task<ApiRequestResult<PageDto<KeycardTemplateDto>>> GetKeycardTemplatesAsync(int organisationId, int pageIndex = 1, int pageSize = 100, System.Collections.Generic.IEnumerable<OrderByParameter> orderBy = null, string searchTerms = null, KeycardTemplateRequestFilter filter = null, CancellationToken cancellationToken = default);
		Task<ApiRequestResult<KeycardTemplateDto>> UpdateKeycardTemplateAsync(int organisationId, int id, UpdateKeycardTemplateDto dto, CancellationToken cancellationToken = default);
	}
}
