namespace Fenvirex.Office.Common.Ribbon
{
    /// <summary>
    /// What a FileOpDialog does with the service: download a document, upload the open file to its
    /// own address, or upload it to a new document's address.
    /// </summary>
    public enum FileOpType
    {
        Open,
        Save,
        SaveNew
    }
}
