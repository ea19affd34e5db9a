/*
 * Two organisation shapes. AddOrganisationDto is the payload for creating an organisation.
 * OrganisationDto is the read shape: it adds an integer id and a Guid, and inherits the audit
 * fields of ChangeTrackingDto. Both carry a name, five shades of highlight colour, contact details
 * and logo bytes.
 */
using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.API.v0.DTO.Organisations
{
  public class AddOrganisationDto
  {
    public string Name { get; set; }
    public string HighlightColorLighter { get; set; }
    public string HighlightColorLight { get; set; }
    public string HighlightColorBase { get; set; }
    public string HighlightColorDark { get; set; }
    public string HighlightColorDarker { get; set; }
    public string OrganisationFullName { get; set; }
    public string OrganisationAddress { get; set; }
    public string OrganisationEmail { get; set; }
    public string OrganisationWebsite { get; set; }
    /// <summary>
    /// Raw logo image bytes; Newtonsoft.Json writes a byte array as a base64 string.
    /// </summary>
    public byte[] LogoData { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add extra logos without creating it first. The
    /// matching property on OrganisationDto has no initializer and stays null unless the JSON sets
    /// it.
    /// </summary>
    public List<byte[]> AdditionalLogosData { get; set; } = new List<byte[]>();
  }

  public class OrganisationDto : ChangeTrackingDto
  {
    public int OrganisationId { get; set; }
    public string Name { get; set; }
    public Guid Guid { get; set; }
    public string HighlightColorLighter { get; set; }
    public string HighlightColorLight { get; set; }
    public string HighlightColorBase { get; set; }
    public string HighlightColorDark { get; set; }
    public string HighlightColorDarker { get; set; }
    public string OrganisationFullName { get; set; }
    public string OrganisationAddress { get; set; }
    public string OrganisationEmail { get; set; }
    public string OrganisationWebsite { get; set; }
    public byte[] LogoData { get; set; }    
    public List<byte[]> AdditionalLogosData { get; set; }
  }
}
