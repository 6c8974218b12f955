/*
 * Provider kinds with explicit codes 0–4; a default value reads as Particular.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EProviderType
    {
        Particular = 0, Company = 1, SubCompany = 2, Repairer = 3, FarmAdministrator = 4 
    }
}
