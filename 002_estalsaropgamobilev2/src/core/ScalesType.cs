/*
 * Holds three independent flags: Material, LabourCost and Waste.
 */
using es.talsaro.utils;

namespace es.talsaro.pgamobile.v2.core
{
    class ScalesType
    {
        public bool Material { get; set; }
        public bool LabourCost { get; set; }
        public bool Waste { get; set; }
    }
}
