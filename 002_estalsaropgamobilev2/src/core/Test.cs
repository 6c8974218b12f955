/*
 * Declares an empty asynchronous launch method that does nothing.
 */
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
    internal class Test
    {
        public async Task launch()
        {
        }
    }
}
