using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// One condition of StatementOptions.Filters. Name is a DBFilter name, a property name or a
    /// column name; In takes a list and Between a list of two values.
    /// </summary>
    public class Filter
    {
        public string Name { get; set; }
        public EFilterType Type { get; set; }
        public object ObjectValue { get; set; }
    }

    public class SynchronizeListOptions<T>
    {
        /// <summary>
        /// DBForeignKey name of the column that scopes the rows.
        /// </summary>
        public string ForeignKey { get; set; }
        public List<T> List { get; set; }
        public bool DeleteIfNotExists { get; set; }
    }

    /// <summary>
    /// Counter of processed rows, readable while a synchronization runs.
    /// </summary>
    public class DataReport
    {
        private int _counter;

        public DataReport(int initial)
        {
            _counter = initial;
        }

        public Task<int> getCounter()
        {
            return Task.FromResult(Volatile.Read(ref _counter));
        }

        internal void increment()
        {
            Interlocked.Increment(ref _counter);
        }
    }

    /// <summary>
    /// Sender for messages that carry no data.
    /// </summary>
    public class EmptyArgs
    {
        public static EmptyArgs instance { get; } = new EmptyArgs();
    }

    public static class Utils
    {
        /// <summary>
        /// Comma-separated list for an SQL IN; quoted values have their single quotes doubled.
        /// </summary>
        public static string buildInString(string[] values, bool quoted = true)
        {
            string[] list = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                list[i] = quoted ? "'" + (values[i] ?? "").Replace("'", "''") + "'" : values[i];
            return string.Join(",", list);
        }
    }
}
