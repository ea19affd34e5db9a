/*
 * Carries a batch of access rights; the list starts empty, so entries can be added without
 * assigning one.
 */
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.AccessRights
{
    public class AddAccessRightsDto
    {
        public List<AddAccessRightInfoDto> AccessRightInfos { get; set; } = new List<AddAccessRightInfoDto>();
    }
}
