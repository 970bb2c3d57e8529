using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages;
using Fenvirex.Api.Rest.Core.Messages.Responses;

namespace Fenvirex.Office.Common.Api.Resources
{
    /// <summary>
    /// Base for one API endpoint; every call is routed through the shared ApiClient with
    /// ResourceName as the path segment, so subclasses only supply the name and query shapes.
    /// </summary>
    public class Resource
    {
        public string ResourceName;
        ApiClient api;

        public Resource(ApiClient api, string resourceName)
        {
            this.api = api;
            ResourceName = resourceName;
        }

        /// <summary>
        /// Gets a list of resources
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="extendedPath"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> Get(Dictionary<string, string> parameters = null, string extendedPath = "")
        {
            return await api.Get(ResourceName, parameters, null, extendedPath);
        }

        /// <summary>
        /// Gets all of the resources in a list variable. This may be a lengthy query depending on what is being queried. It defaults to gathering all resources with pages of 100.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="ids"></param>
        /// <param name="extendedPath"></param>
        /// <returns></returns>
        public async Task<List<dynamic>> GetAll(Dictionary<string, string> parameters = null, string[] ids = null, string extendedPath = "")
        {
            return await GetAll(System.Threading.CancellationToken.None, parameters, ids, extendedPath);
        }

        /// <summary>
        /// Gets all of the resources in a list variable. This may be a lengthy query depending on what is being queried. It defaults to gathering all resources with pages of 100.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="ids"></param>
        /// <param name="extendedPath"></param>
        /// <returns></returns>
        public async Task<List<dynamic>> GetAll(System.Threading.CancellationToken cancellationToken,
            Dictionary<string, string> parameters = null, string[] ids = null, string extendedPath = "")
        {
            // Returns null on any failed page or on cancellation, but an empty list when the first
            // page succeeds with no resources, so callers must tell the two apart.
            var resources = new List<dynamic>();
            var response = await api.Get(ResourceName, parameters, ids, extendedPath);
            if (response.Success)
            {
                if (response.Resources.Any())
                {
                    resources.AddRange(response.Resources);

                    var paging = response.Paging;

                    // Paging is read again after every page, so the loop stops when the server
                    // reports the last page; a page that succeeds but comes back empty does not
                    // end it early.
                    while (paging.Page < paging.PageCount)
                    {
                        // Cancellation is only checked between pages, so the first request always
                        // runs to completion, and results already gathered are discarded rather
                        // than returned partially.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Helpers.ErrorHelper.LogMessage("GetAll cancelled");
                            return null;
                        }

                        response = await response.GetNextPage();
                        if (response.Success)
                        {
                            if (response.Resources.Any())
                                resources.AddRange(response.Resources);
                        }
                        else
                        {
                            Helpers.ErrorHelper.LogMessage("Request unsuccessful");
                            if (response.Errors != null && response.Errors.Any())
                            {
                                Helpers.ErrorHelper.LogMessage("Error retrieving resources:");
                                Helpers.ErrorHelper.LogMessage(response.ErrorsToString());
                            }
                            // A failure part way through drops every page already collected, so
                            // callers never receive an incomplete list.
                            return null;
                        }

                        paging = response.Paging;
                    }
                }
            }
            else
            {
                //Error loading resource
                Helpers.ErrorHelper.LogMessage("Request unsuccessful");

                if (response.Errors != null && response.Errors.Any())
                {
                    Helpers.ErrorHelper.LogMessage("Error retrieving resources:");
                    Helpers.ErrorHelper.LogMessage(response.ErrorsToString());
                }

                return null;
            }

            return resources;
        }

        /// <summary>
        /// Gets a resource by its ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parameters"></param>
        /// <param name="extendedPath"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> Get(string id, Dictionary<string, string> parameters = null, string extendedPath = "")
        {
            string[] ids = null;

            // A null id becomes a null ids array instead of an array holding null, so the request
            // falls back to the plain list query.
            if (id != null)
                ids = new string[] { id };

            return await api.Get(ResourceName, parameters, ids, extendedPath);
        }

        /// <summary>
        /// Gets a Resource based on a string ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parameters"></param>
        /// <param name="extendedPath"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> Get(string[] ids, Dictionary<string, string> parameters = null, string extendedPath = "")
        {
            return await api.Get(ResourceName, parameters, ids, extendedPath);
        }

        /// <summary>
        /// Gets a File Asynchronously
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<string> GetFileAsync(string id, string fileName)
        {
            var response = await api.GetFile(ResourceName, id);

            // A null response or a non-success status gives null; no folder or file is created in
            // that case.
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = response.Content;

                //Create specific folder if it doesn't exist
                var localAppDataFolder = Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData);

                // TempFolderPath starts and ends with a backslash, so plain concatenation yields a
                // valid directory path and a file name can be appended directly.
                var localPath = localAppDataFolder + Fenvirex.Office.Common.Constants.TempFolderPath;

                if (!System.IO.Directory.Exists(localPath))
                {
                    System.IO.Directory.CreateDirectory(localPath);
                }

                //Replace forward slashes and backslashes in the title with dashes
                var invalids = new char[] { '/', '\\', ':', '*', '!', '"', '<', '>', '|' };
                // Splitting with RemoveEmptyEntries joins the pieces with single dashes and drops
                // leading, trailing and repeated separators, so "a//b:" becomes "a-b". A name made
                // only of these characters ends up empty and the path points at the folder itself.
                var titleParts = fileName.Split(invalids, StringSplitOptions.RemoveEmptyEntries);
                fileName = String.Join("-", titleParts);

                var filePath = localPath + fileName;

                // File.Create overwrites any earlier download with the same cleaned name.
                using (var fileStream = System.IO.File.Create(filePath))
                {
                    await content.CopyToAsync(fileStream);

                    //Check if content is chunked, stitch the chunks together and return the complete file path
                    int partCount;
                    IEnumerable<string> partCounts, partNumbers;
                    int partNumber;
                    // Only a 206 response carrying both part headers as integers is treated as the
                    // first part of a split download; otherwise the single body already copied is
                    // the whole file.
                    if (response.StatusCode == System.Net.HttpStatusCode.PartialContent &&
                        response.Headers.TryGetValues("X-Part-Count", out partCounts) &&
                        response.Headers.TryGetValues("X-Part-Number", out partNumbers) &&
                        int.TryParse(partCounts.FirstOrDefault(), out partCount) &&
                        int.TryParse(partNumbers.FirstOrDefault(), out partNumber)
                        )
                    {
                        // Part 1 is the body already written, so the loop asks for parts 2 through
                        // partCount; with X-Part-Count of 3 it requests part_number 2 and then 3,
                        // appending each in order to the same stream. A part that fails gives null.
                        for (var index = 1; index < partCount; index++)
                        {
                            var filePartRequestParameters = new Dictionary<string, string>() {
                            {"part_number", (index + 1).ToString()}
                        };
                            var filePartResponse = await api.GetFile(ResourceName, id, filePartRequestParameters);
                            if (filePartResponse == null || !filePartResponse.IsSuccessStatusCode)
                            {
                                return null;
                            }
                            response = filePartResponse;
                            content = response.Content;
                            await content.CopyToAsync(fileStream);
                        }
                    }
                }

                return filePath;
            }

            return null;
        }

        /// <summary>
        /// Insert Resources Asynchronously
        /// </summary>
        /// <param name="resources"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> InsertAsync(List<dynamic> resources, Dictionary<string, string> parameters = null)
        {
            return await api.Insert(ResourceName, resources, parameters);
        }

        public async Task<ApiResourceResponse<dynamic>> InsertAsync(string resources, Dictionary<string, string> parameters = null)
        {
            return await api.Insert(ResourceName, resources, parameters);
        }

        /// <summary>
        /// Insert a chunk of a file to the API. 
        /// </summary>
        /// <param name="filePart"></param>
        /// <param name="partNumber"></param>
        /// <param name="partCount"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> InsertFileAsync(byte[] filePart, string partNumber, string partCount, string contentTypeHeader, string identifier = null)
        {
            // Part number and count travel as query parameters on every chunk so the server can
            // place each piece; the optional identifier is passed on to ApiClient as it stands.
            var query = new Dictionary<string, string>{
                    {"part_number", partNumber},
                    {"part_count", partCount}
                };

            return await api.InsertFile<dynamic>(ResourceName, filePart, contentTypeHeader, identifier, query);
        }

        /// <summary>
        /// Updates Resources Asynchronously
        /// </summary>
        /// <param name="id"></param>
        /// <param name="resources"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async Task<ApiResourceResponse<dynamic>> UpdateAsync(string[] ids, string resources, Dictionary<string, string> parameters = null)
        {
            return await api.Update(ResourceName, ids, resources, parameters);
        }

        /// <summary>
        /// Deletes Resources Asynchronously
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public async Task<ApiDeleteResponse> DeleteAsync(string[] ids)
        {
            return await api.Delete(ResourceName, ids);
        }
    }
}
