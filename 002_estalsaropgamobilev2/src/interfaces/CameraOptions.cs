/*
 * Settable holder for an integer width and a string path.
 */
using System;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public class CameraOptions
    {
        public Int32 Width { get; set; }
        public string Path { get; set; }
    }
}
