/*
 * Stores one access token as JSON in a file under the user's roaming application-data folder, so a
 * token survives between runs. The property getter reads and deserializes that file, and the
 * setter serializes and overwrites it. Neither side caches anything, so each access goes to disk.
 * SaveAccessToken only routes through the setter.
 */
using DevDefined.OAuth.Framework;
using fastJSON;
using System;
using System.IO;

namespace Fenvirex.Office.Common
{
    public class OAuthConfig
    {
        /// <summary>
        /// An Fenvirex access token
        /// <seealso cref="TokenBase"/>
        /// </summary>
        /// <remarks>Use this to save and restore a token for subsequent use</remarks>
        public TokenBase AccessToken
        {
            get
            {
                // The folder and file names are appended with plain string concatenation, with no
                // separator inserted.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Api.Constants.KeyPath;
                var tokenPath = path + Api.Constants.KeyFileName;
                if (Directory.Exists(path) && File.Exists(tokenPath))
                {
                    return JSON.Instance.ToObject<TokenBase>(File.ReadAllText(tokenPath));
                }
                // No token has been saved yet, so callers must handle null.
                return null;
            }
            set
            {

                var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Api.Constants.KeyPath;
                var tokenPath = path + Api.Constants.KeyFileName;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Replaces any previously saved token.
                File.WriteAllText(tokenPath, JSON.Instance.ToJSON(value));
            }
        }

        public void SaveAccessToken(TokenBase token)
        {
            AccessToken = token;
        }
    }
}
