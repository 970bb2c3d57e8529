using Fenvirex.Api.Messages;
using Fenvirex.Api.Models;
using DevDefined.OAuth.Framework;
using fastJSON;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Task = System.Threading.Tasks.Task;

namespace Fenvirex.Api
{
    /// <summary>
    /// Wraps FenvirexApiContext with typed calls to the frontend API. Each Async method runs its
    /// synchronous twin on the thread pool. Each call returns null when the context gives back a
    /// null response.
    /// </summary>
    public class FenvirexApiClient
    {

        public bool Authorized { get; private set; }

        public delegate void CredentialsChangedEventHandler(TokenBase token);

        private readonly FenvirexApiContext api;

        public FenvirexApiClient(FenvirexApiContext api)
        {
            this.api = api;
            // The starting state is copied from the context, and after that it is kept in step
            // only through AccessTokenChanged.
            Authorized = api.Authorized;
            // The client subscribes to the context's event and never unsubscribes, so the context
            // holds a reference to this client for as long as the context lives.
            api.AccessTokenChanged += AccessTokenChanged;
            // This sets a process-wide option on the shared fastJSON instance. Turning off type
            // extensions keeps "$type" metadata out of the JSON sent to the server and lets the
            // server's plain JSON be read without it. It affects every other user of JSON.Instance
            // too.
            JSON.Instance.Parameters.UseExtensions = false;
        }

        private void AccessTokenChanged(TokenBase token)
        {
            // Authorized follows only whether a token is present. A non-null but expired token
            // still counts as authorized.
            Authorized = token != null;
            // Subscribers are told after Authorized is updated, so a handler that reads it sees
            // the new state.
            OnCredentialsChanged(token);
        }


        /// <summary>
        /// Requests authorization from the Action-Step API (asynchronous).
        /// </summary>
        /// 
        /// <returns>Returns the url to direct the user to for authorization.</returns>
        public Task<string> GetAuthorizationUrlAsync()
        {
            return Task.Run(() =>
            {
                return GetAuthorizationUrl();
            });
        }

        public string GetAuthorizationUrl()
        {
            return api.RequestAuthorization();
        }

        /// <summary>
        /// Authorizes the Action-Step API (asynchronous).
        /// </summary>
        /// 
        /// <param name="code">The code received from authorizing.</param>
        /// 
        /// <returns>Returns a bool indicating status.</returns>
        public Task<bool> AuthorizeSessionAsync(string code)
        {
            return Task.Run(() =>
            {
                return AuthorizeSession(code);
            });
        }

        public bool AuthorizeSession(string code)
        {
            return api.AuthorizeSession(code);
        }

        /// <summary>
        /// Get the current version info (asynchronously).
        /// </summary>
        /// 
        /// <returns>Returns the current version number.</returns>
        public Task<string> GetCurrentVersionAsync()
        {
            return Task.Run(() =>
            {
                return GetCurrentVersion();
            });
        }

        public string GetCurrentVersion()
        {
            Trace.WriteLine("Get current version");

            // The version file is read with a plain, non-HTTPS GET from the resources host, not
            // the API root.
            string response = api.IndependentGetRequestText(@"http://resources.fenvirex.com/addin/outlook/2013/versionInfo.json");
            if (response != null)
            {
                // The result is null when the request returns nothing. A response without
                // currentVersion throws a NullReferenceException instead of returning null.
                VersionInfoResponse versionInfoResponse = JSON.Instance.ToObject<VersionInfoResponse>(response);
                return versionInfoResponse.currentVersion.number;
            }
            return null;
        }

        /// <summary>
        /// Get the current user (asynchronous).
        /// </summary>
        /// 
        /// <returns>Returns the current user Object.</returns>
        public Task<CurrentUserResponse> GetCurrentUserAsync()
        {
            return Task.Run(() =>
            {
                return GetCurrentUser();
            });
        }

        private CurrentUserResponse GetCurrentUser()
        {
            Trace.WriteLine("Get current version");

            string response = api.IndependentGetRequestText(@"https://api.fenvirex.com/frontend/api/current-user");
            if (response != null)
            {
                return JSON.Instance.ToObject<CurrentUserResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Save task (asynchronously).
        /// </summary>
        /// 
        /// <param name="task">The task to save.</param>
        /// 
        /// <returns>Returns a result message.</returns>
        public Task<SaveTaskResponse> SaveTaskAsync(Models.Task task)
        {
            return Task.Run(() =>
            {
                return SaveTask(task);
            });
        }

        public SaveTaskResponse SaveTask(Models.Task task)
        {
            // The API takes a list of tasks, so the single task is wrapped in a one-item list.
            SaveTaskMessage message = new SaveTaskMessage
            {
                tasks = new List<Models.Task>()
                {
                    task
                }
            };
            string json = JSON.Instance.ToJSON(message);

            string response = api.PostRequestText("https://api.fenvirex.com/frontend/api/task", json);
            if (response != null)
            {
                return JSON.Instance.ToObject<SaveTaskResponse>(response);
            }
            return null;
        }

        public Task<GetDocumentResponse> DocumentExistsAsync(string documentName, string folderId, string actionId)
        {
            return Task.Run(() =>
            {
                return DocumentExists(documentName, folderId, actionId);
            });
        }

        public GetDocumentResponse DocumentExists(string documentName, string folderId, string actionId)
        {
            Trace.WriteLine("DocumentExists");

            // The three filters combine, so only a document with a matching name in this folder of
            // this action is found. The name filter is sent as given, with no wildcards added.
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { Constants.DocumentNameEquals, documentName },
                { Constants.FolderIdEquals, folderId },
                { Constants.ActionIdEquals, actionId }
            };

            string response = api.IndependentGetRequestText(BuildQuery(Constants.DocumentEndpoint, parameters));
            if (response != null)
            {
                return JSON.Instance.ToObject<GetDocumentResponse>(response);
            }
            return null;
        }

        public Task<CreateDocumentResponse> UploadDocumentAsync(string documentName, string folderId, string actionId)
        {
            return Task.Run(() =>
            {
                return UploadDocument(documentName, folderId, actionId);
            });
        }

        public CreateDocumentResponse UploadDocument(string documentName, string folderId, string actionId)
        {
            // The API takes a list of documents, so the new document entry is wrapped in a
            // one-item list.
            CreateDocumentRequest request = new CreateDocumentRequest
            {
                documents = new List<Models.Document>()
                {
                    new Models.Document()
                    {
                        document_name = documentName,
                        folder = new DocumentFolder()
                        {
                            folder_id = folderId,
                        },
                        action = new Models.Action(actionId)
                    }
                }
            };
            string json = JSON.Instance.ToJSON(request);

            string response = api.PostRequestText("https://api.fenvirex.com/frontend/api/document-log", json);
            if (response != null)
            {
                return JSON.Instance.ToObject<CreateDocumentResponse>(response);
            }
            return null;
        }

        public Task<DocumentFolder> GetDocumentFoldersAsync(string actionId)
        {
            return Task.Run(() =>
            {
                return GetDocumentFolders(actionId);
            });
        }

        public DocumentFolder GetDocumentFolders(string actionId)
        {
            Trace.WriteLine("Get document folders for an action");

            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "action_id", actionId }
            };

            string response = api.IndependentGetRequestText(BuildQuery(Constants.ActionDocumentFolders, parameters));
            if (response != null)
            {
                GetDocumentFoldersResponse folderResponse = JSON.Instance.ToObject<GetDocumentFoldersResponse>(response);
                // Only the data member is returned, so any other parts of the response are
                // dropped.
                return folderResponse.data;
            }
            return null;
        }

        public Task<GetDocumentUrlResponse> GetDocumentUrlAsync(string logId)
        {
            return Task.Run(() =>
            {
                return GetDocumentUrl(logId);
            });
        }

        private GetDocumentUrlResponse GetDocumentUrl(string logId)
        {
            Trace.WriteLine("Get document url");

            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "log_id", logId }
            };

            string response = api.IndependentGetRequestText(BuildQuery(Constants.DocumentUrlEndpoint, parameters));
            if (response != null)
            {
                return JSON.Instance.ToObject<GetDocumentUrlResponse>(response);
            }
            return null;
        }

        public Task<GetDocumentResponse> GetDocumentAsync(string logId)
        {
            return Task.Run(() =>
            {
                return GetDocument(logId);
            });
        }

        private GetDocumentResponse GetDocument(string logId)
        {
            Trace.WriteLine("Get document");

            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "log_id", logId }
            };

            string response = api.IndependentGetRequestText(BuildQuery(Constants.DocumentEndpoint, parameters));
            if (response != null)
            {
                return JSON.Instance.ToObject<GetDocumentResponse>(response);
            }
            return null;
        }


        /// <summary>
        /// Get list of active rates (asynchronous).
        /// </summary>
        /// 
        /// <returns>An asynchronous task containing the rate items.</returns>
        public Task<RateListResponse> GetRateListAsync()
        {
            return Task.Run(() =>
            {
                return GetRateList();
            });
        }

        private RateListResponse GetRateList()
        {
            Trace.WriteLine("Get rate list");

            // The cast picks the dictionary overload of BuildQuery, because a bare null would be
            // ambiguous with the string-array overload.
            string response = api.IndependentGetRequestText(BuildQuery(Constants.RateSheetEndpoint, (Dictionary<string, string>)null));
            if (response != null)
            {
                return JSON.Instance.ToObject<RateListResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Get tasks for an action (asynchronously).
        /// </summary>
        /// <param name="actionId">The actionId to lookup tasks for.</param>
        /// <returns>Returns an asynchronous task containing the tasks for the action.</returns>
        public Task<TaskListResponse> GetActionTaskListAsync(string actionId)
        {
            return Task.Run(() =>
            {
                return GetActionTaskList(actionId);
            });
        }

        /// <summary>
        /// Get tasks for an action.
        /// </summary>
        /// 
        /// <returns>Returns an object containing the tasks for the action.</returns>
        private TaskListResponse GetActionTaskList(string actionId)
        {
            Trace.WriteLine("Get tasks by action id");

            //api/{ResourceName}?limit=10&detail=T&{Parameter1Name}={Parameter1Value}&.
            string response = api.IndependentGetRequestText(BuildQuery(Constants.TaskEndpoint, Constants.ActionIdEquals, actionId, true, true, 1000));
            if (response != null)
            {
                return JSON.Instance.ToObject<TaskListResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Copy an email attachment to a document folder of an action (asynchronously).
        /// </summary>
        /// <param name="actionId">The actionId to upload to.</param>
        /// <returns>Returns an object containing results.</returns>
        public Task<CopyAttachmentToFolderResponse> UploadAttachmentsToDocumentFolderAsync(string actionId, string attachmentId, string emailId, string folderId)
        {
            return Task.Run(() =>
            {
                return UploadAttachmentsToDocumentFolder(actionId, attachmentId, emailId, folderId);
            });
        }

        /// <summary>
        /// Copy an email attachment to a document folder of an action.
        /// </summary>
        /// 
        /// <returns>Returns an object containing results.</returns>
        private CopyAttachmentToFolderResponse UploadAttachmentsToDocumentFolder(string actionId, string attachmentId, string emailId, string folderId)
        {
            Trace.WriteLine("Get move attachment to action folder");

            var parameters = new Dictionary<string, string>()
            {
                { "action_id", actionId },
                { "old_nfs_path", attachmentId },
                { "email_id", emailId },
                { "folder_id", folderId }
            };

            // The parameters go in the URL query of a POST with no JSON body. The attachment id is
            // sent under the name old_nfs_path.
            string response = api.PostRequestText(BuildQuery(Constants.CopyAttachmentToFolderEndpoint, parameters));
            if (response != null)
            {
                return JSON.Instance.ToObject<CopyAttachmentToFolderResponse>(response);
            }
            return null;
        }


        /// <summary>
        /// Get document folders for an action (asynchronously).
        /// </summary>
        /// <param name="actionId">The actionId to get document folders for.</param>
        /// <returns>Returns a list containing the document folders for an action.</returns>
        public Task<List<DocumentFolder>> GetActionFoldersAsync(string actionId)
        {
            return Task.Run(() =>
            {
                return GetActionFolders(actionId);
            });
        }

        /// <summary>
        /// Get document folders for an action (synchronously).
        /// </summary>
        /// <param name="actionId">The actionId to get document folders for.</param>
        /// <returns>Returns a list containing the document folders for an action.</returns>
        public List<DocumentFolder> GetActionFolders(string actionId)
        {
            Trace.WriteLine("Get action folders");

            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "action_id", actionId }
            };

            string response = api.IndependentGetRequestText(BuildQuery(Constants.ActionFolderEndpoint, parameters));
            if (response != null)
            {
                ActionFolderListResponse folderResponse = JSON.Instance.ToObject<ActionFolderListResponse>(response);
                // Only the results list is returned. It may be null if the response has no results
                // member.
                return folderResponse.results;
            }
            return null;
        }
        /// <summary>
        /// Get the action alias (asynchronously).
        /// </summary>
        /// 
        /// <returns>Returns the action alias.</returns>
        public Task<string> GetActionAliasAsync()
        {
            return Task.Run(() =>
            {
                return GetActionAlias();
            });
        }

        public string GetActionAlias()
        {
            Trace.WriteLine("Get action alias");

            // The cast picks the dictionary overload of BuildQuery, because a bare null would be
            // ambiguous with the string-array overload.
            string response = api.IndependentGetRequestText(BuildQuery(Constants.OrganistationAliases, (Dictionary<string, string>)null));
            if (response != null)
            {
                Aliases aliases = JSON.Instance.ToObject<Aliases>(response);
                return aliases.action_alias;
            }
            return null;
        }

        /// <summary>
        /// Get list of actions based on search term (asynchronously).
        /// </summary>
        /// 
        /// <param name="searchTerm">The search term to filter results.</param>
        /// 
        /// <returns>Returns a list of actions that matched the search term.</returns>
        public Task<List<ActionListResult>> GetActionListAsync(string searchTerm)
        {
            return Task.Run(() =>
            {
                return GetActionList(searchTerm);
            });
        }

        /// <summary>
        /// Get list of actions based on search term.
        /// </summary>
        /// 
        /// <param name="searchTerm">The search term to filter results.</param>
        /// 
        /// <returns>Returns a list of actions that matched the search term.</returns>
        public List<ActionListResult> GetActionList(string searchTerm)
        {
            Trace.WriteLine("Get action list");

            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "keywords", searchTerm },
                { "limit", "101" }
            };

            // Keyword and email lookups go through GetRequestText, while most other reads use
            // IndependentGetRequestText.
            string response = api.GetRequestText(BuildQuery(Constants.KeywordActionsEndpoint, parameters));
            if (response != null)
            {
                ActionListResponse actionResponse = JSON.Instance.ToObject<ActionListResponse>(response);
                // Only the results list is returned. It may be null if the response has no results
                // member.
                return actionResponse.results;
            }
            return null;
        }

        /// <summary>
        /// Get list of actions based on email address and recipient list (asynchronously).
        /// </summary>
        /// 
        /// <param name="senderEmailAddress">The senders email address.</param>
        /// <param name="recipientAddresses">A list of recipients.</param>
        /// 
        /// <returns>Returns a list of actions that match.</returns>
        public Task<List<ActionListResult>> GetRelatedActionListAsync(string senderEmailAddress, List<string> recipientAddresses, string conversationId, string entryId)
        {
            return Task.Run(() =>
            {
                // The arguments are passed by name order, entryId before conversationId. This
                // matches the private method's signature, not the order of this method's own
                // parameters.
                return GetRelatedActionList(senderEmailAddress, recipientAddresses, entryId, conversationId);
            });
        }

        /// <summary>
        /// Get list of actions based on email address and recipient list.
        /// </summary>
        /// 
        /// <param name="fromAddress">The senders email address.</param>
        /// <param name="recipientAddresses">A list of recipients.</param>
        /// 
        /// <returns>Returns a list of actions that match.</returns>
        private List<ActionListResult> GetRelatedActionList(string fromAddress, List<string> recipientAddresses, string entryId, string conversationId = null)
        {
            Trace.WriteLine("Get related action list");

            var parameters = new Dictionary<string, string>();

            parameters.Add("message_id", entryId);
            parameters.Add("from_address", fromAddress);
            StringBuilder toAddresses = new StringBuilder();
            string comma = "";
            // Recipients are joined with commas and no spaces, so ["a@x", "b@y"] becomes
            // "a@x,b@y". An empty list sends an empty to_address, and a null list throws here.
            foreach (var address in recipientAddresses)
            {
                toAddresses.Append(comma).Append(address);
                comma = ",";
            }
            parameters.Add("to_address", toAddresses.ToString());
            // thread_index is added only when a conversation id is given, so the lookup still runs
            // for messages without one.
            if (conversationId != null)
            {
                parameters.Add("thread_index", conversationId);
            }

            string response = api.GetRequestText(BuildQuery(Constants.RelatedActionsEndpoint, parameters));
            if (response != null)
            {
                ActionListResponse actionResponse = JSON.Instance.ToObject<ActionListResponse>(response);
                return actionResponse.results;
            }
            return null;
        }

        /// <summary>
        /// Get actions based on the action id (asynchronously).
        /// </summary>
        /// 
        /// <param name="id">The action id.</param>
        /// 
        /// <returns>Returns an action.</returns>
        public Task<Fenvirex.Api.Models.Action> GetActionByIdAsync(string id)
        {
            return Task.Run(() =>
            {
                return GetActionById(id);
            });
        }

        /// <summary>
        /// Get actions based on the action id.
        /// </summary>
        /// 
        /// <param name="id">The action id.</param>
        /// 
        /// <returns>Returns an action.</returns>
        public Fenvirex.Api.Models.Action GetActionById(string id)
        {
            Trace.WriteLine("Get action by id");

            //api/{ResourceName}?limit=10&detail=T&{Parameter1Name}={Parameter1Value}&.
            string response = api.GetRequestText(BuildQuery(Constants.ActionEndPoint, Constants.ActionIdEquals, id, true, true, 10));
            if (response != null)
            {
                ActionDetailResponse actionResponse = JSON.Instance.ToObject<ActionDetailResponse>(response);
                return actionResponse.actions.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Upload email (asynchronously).
        /// </summary>
        /// 
        /// <param name="email">The email to upload.</param>
        /// 
        /// <returns>Returns a result message.</returns>
        public Task<EmailUploadResponse> UploadEmailAsync(Email email)
        {
            return Task.Run(() =>
            {
                return UploadEmail(email);
            });
        }

        /// <summary>
        /// Upload email.
        /// </summary>
        /// 
        /// <param name="email">The email to upload.</param>
        /// 
        /// <returns>Returns a result message.</returns>
        public EmailUploadResponse UploadEmail(Email email)
        {
            // The API takes a list of emails, so the single email is wrapped in a one-item list.
            EmailUploadMessage message = new EmailUploadMessage
            {
                emails = new List<Email> { email }
            };
            string json = JSON.Instance.ToJSON(message);

            string response = api.PostRequestText("https://api.fenvirex.com/frontend/api/email", json);
            if (response != null)
            {
                return JSON.Instance.ToObject<EmailUploadResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Upload email attachments (asynchronously).
        /// </summary>
        /// 
        /// <param name="attachments">The attachments to upload.</param>
        /// <param name="files">The file bytes.</param>
        /// 
        /// <returns>Returns a result message.</returns>
        public Task<AttachmentResponse> UploadAttachmentsAsync(List<Attachment> attachments, List<KeyValuePair<string, byte[]>> files)
        {
            return Task.Run(() =>
            {
                return UploadAttachments(attachments, files);
            });
        }

        /// <summary>
        /// Upload email attachments.
        /// </summary>
        /// 
        /// <param name="attachments">The attachments to upload.</param>
        /// <param name="files">The file bytes.</param>
        /// 
        /// <returns>Returns a result message.</returns>
        public AttachmentResponse UploadAttachments(List<Attachment> attachments, List<KeyValuePair<string, byte[]>> files)
        {
            AttachmentUploadMessage message = new AttachmentUploadMessage
            {
                email_attachments = attachments
            };
            string json = JSON.Instance.ToJSON(message);

            // The attachment metadata goes as JSON and the file bytes travel alongside it.
            // Matching each file key to its metadata entry is left to the server.
            string response = api.PostRequestText("https://api.fenvirex.com/frontend/api/email-attachment", json, files);
            if (response != null)
            {
                return JSON.Instance.ToObject<AttachmentResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Builds a resource URL from the API root plus name=value pairs in the dictionary's
        /// enumeration order. Passing null asks for the bare resource with no query string.
        /// </summary>
        private string BuildQuery(string endPoint, Dictionary<string, string> parameters)
        {

            // https://api.fenvirex.com/frontend/api/?limit=10&detail=T&keywords=bird
            StringBuilder url = new StringBuilder();
            url.Append("https://api.fenvirex.com/frontend/api/");
            url.Append(endPoint);
            if (parameters != null)
            {
                // Only the first pair gets "?" and each later pair gets "&". An empty dictionary
                // therefore adds no query string at all, the same as passing null.
                string start = "?";
                foreach (var item in parameters)
                {
                    // Keys and values are URL-encoded one by one, so spaces, commas and ampersands
                    // inside values cannot split the query. A null value is written as an empty
                    // value.
                    url.Append(start).Append(HttpUtility.UrlEncode(item.Key)).Append("=").Append(HttpUtility.UrlEncode(item.Value));
                    start = "&";
                }
            }
            return url.ToString();
        }

        /// <summary>
        /// Builds the same URL as the two-argument overload. The limit argument is not added to the
        /// query.
        /// </summary>
        private string BuildQuery(string endPoint, Dictionary<string, string> parameters, int limit)
        {

            // https://api.fenvirex.com/frontend/api/?limit=10&detail=T&keywords=bird
            StringBuilder url = new StringBuilder();
            url.Append("https://api.fenvirex.com/frontend/api/");
            url.Append(endPoint);
            if (parameters != null)
            {
                string start = "?";
                foreach (var item in parameters)
                {
                    url.Append(start).Append(HttpUtility.UrlEncode(item.Key)).Append("=").Append(HttpUtility.UrlEncode(item.Value));
                    start = "&";
                }
            }
            return url.ToString();
        }

        /// <summary>
        /// Wraps a single query term so callers with one filter field share the multi-term URL
        /// layout.
        /// </summary>
        private string BuildQuery(string endPoint, string queryTerm, string searchTerm, bool detail = false, bool exactMatch = false, int limit = 10)
        {
            return BuildQuery(endPoint, new string[] { queryTerm }, searchTerm, detail, exactMatch, limit);
        }

        /// <summary>
        /// Builds a search URL for endpoints that take detail, limit and wildcard filters. The
        /// search term goes in as it is, so a null term gives "**", or an empty value when
        /// exactMatch is set.
        /// </summary>
        private string BuildQuery(string endPoint, IEnumerable<string> queryTerms, string searchTerm, bool detail = false, bool exactMatch = false, int limit = 10)
        {

            // https://api.fenvirex.com/frontend/api/?limit=10&detail=T&keywords=bird

            StringBuilder url = new StringBuilder();
            StringBuilder searchValue = new StringBuilder();

            url.Append("https://api.fenvirex.com/frontend/api/");
            url.Append(endPoint).Append("?");
            // This overload always writes detail and limit first, so the URL looks like
            // ".../task?detail=T&limit=1000&action_id_eq=42" with the search term after them.
            url.Append("detail=").Append(detail ? "T" : "F");
            url.Append("&limit=").Append(limit);

            if (exactMatch)
            {
                searchValue.Append(searchTerm);
            }
            else
            {
                // Without exactMatch the term is wrapped as a wildcard pattern, so "bird" is sent
                // as "*bird*" and matches any value containing it. Both stars are URL-encoded
                // along with the term.
                searchValue.Append("*").Append(searchTerm).Append("*");
            }

            foreach (var queryTerm in queryTerms)
            {
                // Every query term gets the same value, so several terms widen the search over
                // several fields with one pattern instead of each term having its own value.
                url.Append("&").Append(HttpUtility.UrlEncode(queryTerm)).Append("=").Append(HttpUtility.UrlEncode(searchValue.ToString()));
            }
            return url.ToString();
        }

        public event CredentialsChangedEventHandler CredentialsChanged;

        private void OnCredentialsChanged(TokenBase token)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call does not cause a NullReferenceException.
            CredentialsChangedEventHandler handler = CredentialsChanged;
            if (handler != null)
            {
                handler(token);
            }
        }

        public void ResetAuth()
        {
            // Clearing the auth in the context is expected to raise AccessTokenChanged, which is
            // what updates Authorized and notifies subscribers.
            api.ResetAuth();
        }
    }
}
