/*
 * Keeps an in-memory list of release notes and returns the ones newer than a given version for the
 * current platform. Each note carries a version number and may carry an operating system.
 * CurrentVersion is 6, the highest Version in the list, so passing CurrentVersion to
 * GetChangesFromVersion returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto que se utiliza para registrar los cambios de la app.
    /// </summary>
    internal class DTOChangeLog
    {
        //Siempre actualizar una vez añadido cambios desde la última vez
        public const int CurrentVersion = 6;
        public int Version { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A null or blank value means the note applies on every platform. Any other value must
        /// equal Device.RuntimePlatform for the note to be returned.
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// Returns only the description text, so a note can be shown directly.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Keeps the notes whose version is strictly greater than the one given, in list order. On
        /// iOS, version 4 returns the two version 5 notes and the two version 6 notes. On Android,
        /// version 2 returns all four version 3 notes, including the Android-only one, plus every
        /// later note.
        /// </summary>
        public static List<DTOChangeLog> GetChangesFromVersion(int version)
        {
            return Changes.Where(reg => reg.Version > version && (reg.OS == Device.RuntimePlatform || string.IsNullOrWhiteSpace(reg.OS))).ToList();
        }

        /// <summary>
        /// The list is built once when the class is first used. The Android 6 note is the only
        /// entry that sets OS.
        /// </summary>
        private static List<DTOChangeLog> Changes { get; } = new List<DTOChangeLog>()
                                                {
                                                    new DTOChangeLog() { Version = 1, Description = "- Se cambia la posición del botón sincronizar para mejorar la accesibilidad de la aplicación (esquina inferior derecha)"},
                                                    new DTOChangeLog() { Version = 1, Description = "- Ya no es necesario sincronizar para ver los partes finalizados"},
                                                    new DTOChangeLog() { Version = 2, Description = "- Solucionado errores de marcado al realizar llamadas de telefono desde una cita"},
                                                    new DTOChangeLog() { Version = 3, Description = "- Mejoras en la ejecución de tareas en segundo plano"},
                                                    new DTOChangeLog() { Version = 3, Description = "- Mayor velocidad en el listado de tareas"},
                                                    new DTOChangeLog() { Version = 3, Description = "- Solución de errores para mejorar la estabilidad"},
                                                    new DTOChangeLog() { Version = 3, Description = "- Versión mínima de android ahora es Android 6", OS = Device.Android},
                                                    new DTOChangeLog() { Version = 4, Description = "- El listado de partes admite un color de fondo por cada compañia"},
                                                    new DTOChangeLog() { Version = 5, Description = "- Mejoras en el proceso de sincronización de partes, ahora se ejecuta automáticamente en segundo plano"},
                                                    new DTOChangeLog() { Version = 5, Description = "- El tiempo para que la app consulte si debe realizar una sincronización completa ahora es de una semana"},
                                                    new DTOChangeLog() { Version = 6, Description = "- Solucionado error por el que no se descargaban partes no asociados a expedientes"},
                                                    new DTOChangeLog() { Version = 6, Description = "- Solucionado error por el que no se envian inmediatamente las fotografias añadidas desde la galeria"},
                                                };
    }
}
