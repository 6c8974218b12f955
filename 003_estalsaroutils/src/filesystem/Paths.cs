/*
 * Adds the platform's directory separator to the end of a path when it is missing.
 */
using System;

namespace es.talsaro.utils.filesystem {
    public class Paths {
        //Asegura que el path acaba en "/"
        public static string getPathWithFinalBar(string path) {
            string finalBar;
            // Uses a backslash on Windows NT and a slash elsewhere, so "logs" becomes "logs\" on
            // Windows and "logs/" on Linux.
            if(Environment.OSVersion.Platform == PlatformID.Win32NT) {
                finalBar = "\\";
            } else {
                finalBar = "/";
            }
            if(!path.EndsWith(finalBar)) {
                path = path + finalBar;
            }
            return path;
        }
    }
}
