/*
 * Contract giving two storage paths, one for general data and one for budget data.
 */
namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IFileHelper
    {
        string getDataStoragePath();        
        string getDataBudgetStoragePath();
    }
}
