// Stand-in for the NuGet package Google.Apis.Gmail.v1 (not served here), written from Jalveren's
// calls (src/GmailSystem.cs) on the served Google.Apis core. Only the members Jalveren calls.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1 {
  /// <summary>Gmail API v1 client: https://gmail.googleapis.com/gmail/v1/...</summary>
  public class GmailService : BaseClientService {
    public const string Version = "v1";

    /// <summary>
    /// Only this constructor exists here; the library also has a parameterless one.
    /// </summary>
    public GmailService(Initializer initializer) : base(initializer) {
      Users = new UsersResource(this);
    }

    public override string Name => "gmail";
    public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://gmail.googleapis.com/");
    public override string BasePath => "";
    public override string BatchUri => GetEffectiveUri(null, "https://gmail.googleapis.com/batch/gmail/v1");
    public override string BatchPath => "batch/gmail/v1";
    public override IList<string> Features => new string[0];

    /// <summary>
    /// Only the modify scope is defined in this stub; the library's Scope class lists Gmail's other
    /// scopes too.
    /// </summary>
    public class Scope {
      /// <summary>Read, compose and send mail, and move it to the trash.</summary>
      public static string GmailModify = "https://www.googleapis.com/auth/gmail.modify";
    }

    public virtual UsersResource Users { get; }
  }

  /// <summary>Base of every Gmail request.</summary>
  public abstract class GmailBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse> {
    protected GmailBaseServiceRequest(IClientService service) : base(service) {
    }

    /// <summary>
    /// Registers no standard query parameters, unlike the library's base request, which adds alt,
    /// fields, key, prettyPrint, quotaUser and the rest; those properties don't exist here either.
    /// </summary>
    protected override void InitParameters() {
      base.InitParameters();
    }

    /// <summary>Registers one path or query parameter of the method.</summary>
    protected void AddParameter(string name, string type, bool required) {
      RequestParameters.Add(name, new Parameter {
        Name = name, IsRequired = required, ParameterType = type, DefaultValue = null, Pattern = null
      });
    }
  }

  /// <summary>The "users" collection.</summary>
  public class UsersResource {
    private readonly IClientService service;

    public UsersResource(IClientService service) {
      this.service = service;
      Messages = new MessagesResource(service);
    }

    /// <summary>
    /// Messages is the only sub-collection in this stub; the library's users resource also has
    /// Drafts, Labels, Threads, History and Settings.
    /// </summary>
    public virtual MessagesResource Messages { get; }

    /// <summary>users.getProfile: the mailbox's address and counts.</summary>
    public virtual GetProfileRequest GetProfile(string userId) => new GetProfileRequest(service, userId);

    public class GetProfileRequest : GmailBaseServiceRequest<Profile> {
      public GetProfileRequest(IClientService service, string userId) : base(service) {
        UserId = userId;
        InitParameters();
      }

      [RequestParameter("userId", RequestParameterType.Path)]
      public virtual string UserId { get; private set; }

      public override string MethodName => "getProfile";
      public override string HttpMethod => "GET";
      public override string RestPath => "gmail/v1/users/{userId}/profile";

      protected override void InitParameters() {
        base.InitParameters();
        AddParameter("userId", "path", true);
      }
    }

    /// <summary>The "users.messages" collection.</summary>
    public class MessagesResource {
      private readonly IClientService service;

      public MessagesResource(IClientService service) {
        this.service = service;
        Attachments = new AttachmentsResource(service);
      }

      public virtual AttachmentsResource Attachments { get; }

      /// <summary>users.messages.list</summary>
      public virtual ListRequest List(string userId) => new ListRequest(service, userId);

      /// <summary>users.messages.get</summary>
      public virtual GetRequest Get(string userId, string id) => new GetRequest(service, userId, id);

      /// <summary>users.messages.trash: moves the message to the trash.</summary>
      public virtual TrashRequest Trash(string userId, string id) => new TrashRequest(service, userId, id);

      /// <summary>
      /// Only userId, maxResults, pageToken and q exist here; the library's list request also takes
      /// labelIds and includeSpamTrash.
      /// </summary>
      public class ListRequest : GmailBaseServiceRequest<ListMessagesResponse> {
        public ListRequest(IClientService service, string userId) : base(service) {
          UserId = userId;
          InitParameters();
        }

        [RequestParameter("userId", RequestParameterType.Path)]
        public virtual string UserId { get; private set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual long? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        /// <summary>Gmail search query, e.g. "has:attachment".</summary>
        [RequestParameter("q", RequestParameterType.Query)]
        public virtual string Q { get; set; }

        public override string MethodName => "list";
        public override string HttpMethod => "GET";
        public override string RestPath => "gmail/v1/users/{userId}/messages";

        protected override void InitParameters() {
          base.InitParameters();
          AddParameter("userId", "path", true);
          AddParameter("maxResults", "query", false);
          AddParameter("pageToken", "query", false);
          AddParameter("q", "query", false);
        }
      }

      /// <summary>
      /// Has no format parameter, unlike the library's, so Gmail answers in its default full
      /// format.
      /// </summary>
      public class GetRequest : GmailBaseServiceRequest<Message> {
        public GetRequest(IClientService service, string userId, string id) : base(service) {
          UserId = userId;
          Id = id;
          InitParameters();
        }

        [RequestParameter("userId", RequestParameterType.Path)]
        public virtual string UserId { get; private set; }

        [RequestParameter("id", RequestParameterType.Path)]
        public virtual string Id { get; private set; }

        public override string MethodName => "get";
        public override string HttpMethod => "GET";
        public override string RestPath => "gmail/v1/users/{userId}/messages/{id}";

        protected override void InitParameters() {
          base.InitParameters();
          AddParameter("userId", "path", true);
          AddParameter("id", "path", true);
        }
      }

      public class TrashRequest : GmailBaseServiceRequest<Message> {
        public TrashRequest(IClientService service, string userId, string id) : base(service) {
          UserId = userId;
          Id = id;
          InitParameters();
        }

        [RequestParameter("userId", RequestParameterType.Path)]
        public virtual string UserId { get; private set; }

        [RequestParameter("id", RequestParameterType.Path)]
        public virtual string Id { get; private set; }

        public override string MethodName => "trash";
        public override string HttpMethod => "POST";
        public override string RestPath => "gmail/v1/users/{userId}/messages/{id}/trash";

        protected override void InitParameters() {
          base.InitParameters();
          AddParameter("userId", "path", true);
          AddParameter("id", "path", true);
        }
      }

      /// <summary>The "users.messages.attachments" collection.</summary>
      public class AttachmentsResource {
        private readonly IClientService service;

        public AttachmentsResource(IClientService service) {
          this.service = service;
        }

        /// <summary>users.messages.attachments.get: the attachment body, data in URL-safe base64.</summary>
        public virtual GetRequest Get(string userId, string messageId, string id) =>
          new GetRequest(service, userId, messageId, id);

        public class GetRequest : GmailBaseServiceRequest<MessagePartBody> {
          public GetRequest(IClientService service, string userId, string messageId, string id) : base(service) {
            UserId = userId;
            MessageId = messageId;
            Id = id;
            InitParameters();
          }

          [RequestParameter("userId", RequestParameterType.Path)]
          public virtual string UserId { get; private set; }

          [RequestParameter("messageId", RequestParameterType.Path)]
          public virtual string MessageId { get; private set; }

          [RequestParameter("id", RequestParameterType.Path)]
          public virtual string Id { get; private set; }

          public override string MethodName => "get";
          public override string HttpMethod => "GET";
          public override string RestPath => "gmail/v1/users/{userId}/messages/{messageId}/attachments/{id}";

          protected override void InitParameters() {
            base.InitParameters();
            AddParameter("userId", "path", true);
            AddParameter("messageId", "path", true);
            AddParameter("id", "path", true);
          }
        }
      }
    }
  }
}
