/*
 * Maps one voicemail row, read from JSON, onto a record with the remote contact type, the audio
 * file name and the message length. The length is read through TimeSpanJsonConverter and stays
 * zero when the field is absent.
 */
namespace Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService
{
  using System;
  using System.Text.Json.Serialization;
  using Common;
  using Scaffolding.Services.SerializationService.Converter;
  using VCardService;

  public class VoicemailRecord : BaseRecord
  {
    [JsonPropertyName( "remoteClass" )]
    public VCardType ContactType { get; set; }

    [JsonPropertyName( "file" )]
    public string? FileName { get; set; }

    [JsonPropertyName( "fileLength" )]
    [JsonConverter( typeof( TimeSpanJsonConverter ))]
    public TimeSpan Length { get; set; } = TimeSpan.Zero;
  }
}
