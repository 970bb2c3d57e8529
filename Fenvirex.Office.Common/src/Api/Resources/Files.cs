/*
 * Uploads a byte array to the "files" resource in consecutive chunks and downloads files by
 * delegating to the base class. CreateFileAsync slices the data into parts of
 * Constants.MaxFilePartSize bytes. Each part is wrapped in a hand-built multipart/form-data body,
 * all sharing one random boundary, and is sent with its part number and the total part count. The
 * id returned for the first accepted part is sent with every later part. Each part may fail once
 * and be resent; a second consecutive failure ends the upload and returns that failed response.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Files : Resource
    {
        public Files(ApiClient api) : base(api, "files")
        {
        }

        /// <summary>
        /// Passes both arguments straight to the base GetFileAsync and returns its string.
        /// </summary>
        public async Task<string> DownloadFileAsync(string file, string fileName)
        {
            return await GetFileAsync(file, fileName);
        }

        public async Task<ApiResourceResponse<dynamic>> CreateFileAsync(byte[] file, string fileName)
        {
            string boundary = "----------" + Guid.NewGuid().ToString();
            string contentType = "multipart/form-data; boundary=" + boundary;

            // max part size: a multiple of 1 Mb
            int maxPartSize = Constants.MaxFilePartSize;

            // calculate number of parts
            int partCount = (file.Length - 1) / maxPartSize + 1;
            // partCount above is a ceiling division. If maxPartSize were 1,048,576, a
            // 2,621,440-byte file gives 2,621,439 / 1,048,576 = 2, plus 1 = 3 parts. An empty
            // array still gives 1, because -1 / maxPartSize truncates to 0.
            if (partCount < 1)
            {
                throw new ArgumentException("File argument invalid, part count less than 1");
            }

            bool retryPart = false;
            ApiResourceResponse<dynamic> response = null;
            string fileIdentifier = null;

            // start uploading parts
            int partNumber = 1;
            while (partNumber <= partCount)
            {
                // size of the current part
                int size;
                if (partNumber != partCount)
                {
                    size = maxPartSize;
                }
                else
                {
                    // The last part takes the remainder; in the 3-part example that is 2,621,440 −
                    // 2 × 1,048,576 = 524,288 bytes.
                    size = file.Length - ((partCount - 1) * maxPartSize);
                }

                // fill part buffer            
                var part = new byte[size];
                // The offset depends only on partNumber, so a retried part copies exactly the same
                // bytes again.
                int offset = (partNumber - 1) * maxPartSize;
                Buffer.BlockCopy(file, offset, part, 0, size);

                // assemble multipart package
                var multipartContent = new List<byte[]>();

                // Each request is a complete multipart document with one file field, opened and
                // closed by the boundary shared across all parts.
                string multipartHeader =
                    "--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n" +
                    "Content-Type: application/oct-stream\r\n" +
                    "Content-Transfer-Encoding: base64\r\n\r\n";

                multipartContent.Add(Encoding.ASCII.GetBytes(multipartHeader));
                multipartContent.Add(part);
                multipartContent.Add(Encoding.ASCII.GetBytes("\r\n"));
                multipartContent.Add(Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));

                // concatenate all package parts
                var content = new byte[multipartContent.Sum(a => a.Length)];
                int bytesCopied = 0;
                foreach (var packagePart in multipartContent)
                {
                    System.Buffer.BlockCopy(packagePart, 0, content, bytesCopied, packagePart.Length);
                    bytesCopied += packagePart.Length;
                }
                
                // execute the request
                response = await InsertFileAsync(content, partNumber.ToString(),
                    partCount.ToString(), contentType, fileIdentifier);

                // validate the response
                if (response.Success == true && response.Resources != null)
                {
                    // grab the file identifier from the first response
                    if (fileIdentifier == null)
                    {
                        // The id comes from the first resource of the first successful response
                        // and is sent with every later part.
                        fileIdentifier = response.Resources.First().id;
                    }

                    // move on to the next part
                    partNumber++;
                    // Clearing the flag gives each new part its own single retry.
                    retryPart = false;
                } else
                {
                    // do one more attempt after the first failed attempt
                    if (!retryPart)
                    {
                        // partNumber is left unchanged, so the next loop pass rebuilds and resends
                        // the same part.
                        retryPart = true;
                    }
                    else
                    {
                        return response;
                    }
                }
            }

            // Reached only after every part succeeded, so this is the response for the last part.
            return response;
        }
    }
}
