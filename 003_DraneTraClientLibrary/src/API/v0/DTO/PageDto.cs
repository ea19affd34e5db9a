/*
 * Paging metadata, plus a generic variant that adds the items of one page.
 */
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO
{
  public class PageDto
  {
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public int PageCount { get; set; }
    public int Total { get; set; }
  }

  public class PageDto<T> : PageDto
  {
    public PageDto()
    {
      // Content starts empty rather than null, so a response with no Content field can still be
      // enumerated.
      Content = new List<T>();
    }

    public IEnumerable<T> Content { get; set; }
  }
}
