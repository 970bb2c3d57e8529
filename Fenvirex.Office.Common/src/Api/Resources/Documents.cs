/*
 * Builds queries and JSON request bodies for the actiondocuments resource and passes them to the
 * inherited Resource methods Get, InsertAsync and UpdateAsync. Lookups put filter, field and
 * include values into a string dictionary that ApiClient sends as the query. Writes build one
 * anonymous object per document with its type, name or source, and folder and action
 * relationships. They then wrap the objects in a data member, serialize it with fastJSON and send
 * the text. No method keeps state between calls, so they can be called in any order.
 */
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using fastJSON;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Documents : Resource
    {
        public Documents(ApiClient api)
            : base(api, "actiondocuments")
        {

        }

        /// <summary>
        /// Looks up one document by id with the ids overload of Get, wrapping the id in a
        /// one-element array.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> GetDocumentByIdAsync(string id)
        {
            var documentRequestQuery = new Dictionary<string, string>();
            // The fields list limits which document attributes come back, and include adds the
            // related action and folder records to the same response.
            documentRequestQuery.Add("fields", "id,folder,action,name,modifiedTimestamp,sharepointUrl");
            documentRequestQuery.Add("include", "action,folder");

            return await Get(new string[] { id }, documentRequestQuery);
        }

        /// <summary>
        /// Runs a filtered list query rather than a fetch by id, so the response may hold zero, one
        /// or several matching documents.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> GetDocumentByNameActionFolder(string documentName, string extension, string folderId, string actionId)
        {
            ErrorHelper.LogMessage("Documents.GetDocumentByNameActionFolder");

            var documentRequestQuery = new Dictionary<string, string>();
            documentRequestQuery.Add("name", documentName);
            documentRequestQuery.Add("action", actionId);

            // A null or empty extension is left out of the query, so the lookup then matches on
            // name and action alone.
            if (!string.IsNullOrEmpty(extension))
            {
                documentRequestQuery.Add("extension", extension);
            }

            // Only a null folderId drops the folder filter; an empty string is still added as a
            // folder value, unlike the extension check above.
            if (folderId != null)
                documentRequestQuery.Add("folder", folderId);

            return await Get(documentRequestQuery);
        }

        /// <summary>
        /// Finds several documents in one request by sending every name in a single name_in value,
        /// together with the action filter and the optional folder filter.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> GetDocumentsByNamesActionFolder(IEnumerable<String> documentNames, string folderId, string actionId)
        {
            ErrorHelper.LogMessage("Documents.GetDocumentsByNamesActionFolder");

            var documentRequestQuery = new Dictionary<string, string>();
            // Each name is wrapped in double quotes before joining, so names that contain commas
            // stay whole, e.g. "a.docx","b,c.docx".
            documentRequestQuery.Add("name_in", string.Join(",", documentNames.Select(n => "\"" + n + "\"").ToArray()));
            documentRequestQuery.Add("action", actionId);

            if (folderId != null)
                documentRequestQuery.Add("folder", folderId);

            return await Get(documentRequestQuery);
        }

        /// <summary>
        /// Every document in the batch shares the same folder and action. A null folderId is sent
        /// as an empty folder id, so the folder relationship is always in the body.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> CopyFilesFromResourceAsync(Dictionary<string, string> files, string folderId, string actionId)
        {
            //Post files to action folder
            var documentList = new List<dynamic>();

            foreach (var file in files)
            {
                // Each dictionary key is the uploaded source and each value is the document name.
                documentList.Add(new
                {
                    type = "actiondocuments",
                    name = file.Value,
                    source = file.Key,
                    relationships = new
                    {
                        folder = new
                        {
                            data = new
                            {
                                id = folderId ?? "",
                                type = "actionfolders"
                            }
                        },
                        action = new
                        {
                            data = new
                            {
                                id = actionId,
                                type = "actions"
                            }
                        }
                    }
                });
            }

            // Both branches below overwrite this value, so the empty string is never sent.
            var documentsValue = "";

            // A single document is sent as one data object and several as a data array; an empty
            // dictionary sends an empty array.
            if (documentList.Count == 1)
            {
                // Single is called only after the count check has shown exactly one entry, so it
                // returns that entry.
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList.Single() });
            }
            else
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList });
            }
            // The string overload of InsertAsync passes the prepared JSON text and the resource
            // name on to ApiClient.Insert.
            return await InsertAsync(documentsValue);
        }

        /// <summary>
        /// Creates a document with no source and sends the same relationship shape as the copy
        /// method, including the empty folder id when folderId is null.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> CreateDocumentAsync(string name, string folderId, string actionId)
        {
            var documentList = new List<dynamic>();
            documentList.Add(new
            {
                type = "actiondocuments",
                name = name,
                relationships = new
                {
                    folder = new
                    {
                        data = new
                        {
                            id = folderId ?? "",
                            type = "actionfolders"
                        }
                    },
                    action = new
                    {
                        data = new
                        {
                            id = actionId,
                            type = "actions"
                        }
                    }
                }
            });

            var documentsValue = "";

            // The list always holds one entry here, so the body is a single data object.
            if (documentList.Count == 1)
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList.Single() });
            }
            else
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList });
            }

            return await InsertAsync(documentsValue);
        }

        /// <summary>
        /// Same as the name-only overload, with the uploaded file given as the document source.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> CreateDocumentAsync(string name, string file, string folderId, string actionId)
        {
            var documentList = new List<dynamic>();
            documentList.Add(new
            {
                type = "actiondocuments",
                name = name,
                source = file,
                relationships = new
                {
                    folder = new
                    {
                        data = new
                        {
                            id = folderId ?? "",
                            type = "actionfolders"
                        }
                    },
                    action = new
                    {
                        data = new
                        {
                            id = actionId,
                            type = "actions"
                        }
                    }
                }
            });

            var documentsValue = "";

            // As in the name-only overload, the list always holds one entry here, so the body is a
            // single data object.
            if (documentList.Count == 1)
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList.Single() });
            }
            else
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList });
            }

            return await InsertAsync(documentsValue);
        }

        /// <summary>
        /// Only the source changes; the name and relationships are left out of the body.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> UpdateDocumentAsync(string id, string file)
        {
            var documentList = new List<dynamic>();
            // The body carries only type, id and source, so only the source is sent in the update.
            documentList.Add(new
            {
                type = "actiondocuments",
                id = id,
                source = file
            });

            var documentsValue = "";

            if (documentList.Count == 1)
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList.Single() });
            }
            else
            {
                documentsValue = fastJSON.JSON.ToJSON(new { data = documentList });
            }
            // The id goes both into the body and into the ids argument, so UpdateAsync directs the
            // request at that one document through ApiClient.Update.
            return await UpdateAsync(new string[] { id }, documentsValue);
        }
    }
}
