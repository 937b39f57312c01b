/*
 * Holds a query, its result data as text, the row count and the run time in milliseconds.
 */
namespace Attain.Contract.Dtos
{
    public class QueryResultDto
    {
        public string? Query { get; set; }
        public string? Data { get; set; }
        public int RowCount { get; set; }
        public long ExecutionTimeMs { get; set; }
    }
}
