/*
 * Contract to present a share action with a title, a message and file paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IShare
    {
        Task Show(string title, string message, List<string> filesPath);
    }
}
