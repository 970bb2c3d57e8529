/*
 * Fixed values for the key file's folder path, file name and largest file part size.
 */
namespace Fenvirex.Office.Common.Api
{
    public static class Constants
    {
        //IO
        public const string KeyPath = @"\Fenvirex\Office\";

        public const string KeyFileName = @"token.json";

        public const int MaxFilePartSize = 5242880;
    }
}
