/*
 * Paging state of a list response. The explorer reads Page against PageCount to decide whether a
 * further page exists, and shows RecordCount as the total.
 */
namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
    public class Paging
    {
        public int RecordCount { get; set; }
        public int PageCount { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string PreviousPageUri { get; set; }
        public string NextPageUri { get; set; }

        public Paging(int recordCount, int pageCount, int page, int pageSize, string prevPage, string nextPage)
        {
            RecordCount = recordCount;
            PageCount = pageCount;
            Page = page;
            PageSize = pageSize;
            PreviousPageUri = prevPage;
            NextPageUri = nextPage;
        }
    }
}
