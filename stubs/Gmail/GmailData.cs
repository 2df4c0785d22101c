// Stand-in for the NuGet package Google.Apis.Gmail.v1 (not served here), written from Jalveren's
// calls (src/GmailSystem.cs) on the served Google.Apis core: the data classes, with the JSON
// names of Gmail's REST API.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1.Data {
  /// <summary>Answer of users.getProfile.</summary>
  public class Profile : IDirectResponseSchema {
    [JsonProperty("emailAddress")]
    public virtual string EmailAddress { get; set; }

    public virtual string ETag { get; set; }
  }

  /// <summary>Answer of users.messages.list.</summary>
  public class ListMessagesResponse : IDirectResponseSchema {
    [JsonProperty("messages")]
    public virtual IList<Message> Messages { get; set; }

    [JsonProperty("nextPageToken")]
    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
  }

  /// <summary>A mail message.</summary>
  public class Message : IDirectResponseSchema {
    [JsonProperty("id")]
    public virtual string Id { get; set; }

    /// <summary>Milliseconds since the Unix epoch (sent as a string of digits).</summary>
    [JsonProperty("internalDate")]
    public virtual long? InternalDate { get; set; }

    [JsonProperty("payload")]
    public virtual MessagePart Payload { get; set; }

    public virtual string ETag { get; set; }
  }

  /// <summary>One MIME part of a message.</summary>
  public class MessagePart {
    [JsonProperty("body")]
    public virtual MessagePartBody Body { get; set; }

    [JsonProperty("filename")]
    public virtual string Filename { get; set; }

    [JsonProperty("mimeType")]
    public virtual string MimeType { get; set; }

    [JsonProperty("parts")]
    public virtual IList<MessagePart> Parts { get; set; }
  }

  /// <summary>Body of a part; also the answer of users.messages.attachments.get.</summary>
  public class MessagePartBody : IDirectResponseSchema {
    [JsonProperty("attachmentId")]
    public virtual string AttachmentId { get; set; }

    /// <summary>URL-safe base64 body.</summary>
    [JsonProperty("data")]
    public virtual string Data { get; set; }

    [JsonProperty("size")]
    public virtual int? Size { get; set; }

    public virtual string ETag { get; set; }
  }
}
