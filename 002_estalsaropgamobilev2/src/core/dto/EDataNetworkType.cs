/*
 * Network types whose cellular members equal their generation number, with Wifi set apart at 100
 * and 1 unused.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EDataNetworkType
    {
        Unknown = 0,
        TwoG = 2,
        ThreeG = 3,
        FourG = 4,
        FiveG = 5,
        Wifi = 100
    }
}
