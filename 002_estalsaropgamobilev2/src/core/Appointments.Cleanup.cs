/*
 * Removes appointment data from the local database and tracks which appointments need updating.
 * DeleteClosedAppointments and DeleteAppointmentsFromDisabledProviders each select appointments by
 * provider UID, pass every one to DeleteAppointment, and count how many of those calls returned
 * true. DeleteAppointment erases an appointment's image files from disk, then its detail, phone
 * and DTOResponseThird rows, and removes the appointment row last. SetRequireUpdate and
 * GetAppointmentToRequireUpdate write and read the RequireUpdate flag of appointments matched by
 * provider UID. Every method opens its own connection through createDataBaseConnection(true) and
 * disposes it when done.
 */
using es.talsaro.pgamobile.v2.dataaccess;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using es.talsaro.pgamobile.v2.core.dto;
using System.Linq;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    public partial class Appointments : Base
    {
        private static readonly string TAG = nameof(Appointments);
        /// <summary>
        /// Static, so one instance is shared by every Appointments object; an initial count of 1
        /// admits one holder at a time.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreFileWriter = new SemaphoreSlim(1);

        /// <summary>
        /// Returns how many appointments were deleted across all providers whose option allows it;
        /// for example, two providers, one with the option on and three matching appointments of
        /// which one delete fails, give 2.
        /// </summary>
        public async Task<int> DeleteClosedAppointments()
        {
            int result = 0;
            // Options is built on the same connection, and both are disposed when the block ends.
            using (var db = createDataBaseConnection(true))
            using (var opt = new Options(db))
            {
                // The helper is created on this open connection, but its DeleteAppointment still
                // opens a connection of its own for each appointment.
                var appointmentshelper = new Appointments(db);
                var providershelper = new Providers(db);
                // Each endpoint from getActiveEndpointsLocal is handled on its own, so one
                // provider's option never affects another.
                var peps = await providershelper.getActiveEndpointsLocal();
                foreach (var p in peps)
                {
                    // Per-provider setting read through Options; providers for which it returns
                    // false keep all their appointments.
                    if (await opt.GetDeleteClosedAppointments(p.Uid))
                    {
                        // Selects appointments of this provider whose LocalStatus is 1 or 2;
                        // appointments with any other status are not touched here.
                        var statements = await db.Statement.selectAsync<DTOAppointmentStatus>(new StatementOptions()
                        {
                            Filters = new List<Filter>()
                                    {
                                        new Filter()
                                        {
                                            Name = nameof(DTOAppointmentBase.UIDProvider),
                                            Type = EFilterType.Equal,
                                            ObjectValue = p.Uid
                                        },
                                        new Filter()
                                        {
                                            Name = nameof(DTOAppointmentStatus.LocalStatus),
                                            Type = EFilterType.In,
                                            ObjectValue = new List<int>()
                                            {
                                                2,
                                                1
                                            }
                                        }
                                    }
                        });
                        foreach (var a in statements)
                        {
                            // Only appointments whose full deletion reported true are counted; a
                            // failed one may still have lost some of its child rows.
                            if (await appointmentshelper.DeleteAppointment(a))
                            {
                                result++;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Purges everything tied to providers whose Enabled is false and then the providers
        /// themselves; the returned count covers appointments only, not the other tables.
        /// </summary>
        public async Task<int> DeleteAppointmentsFromDisabledProviders()
        {
            int result = 0;
            using (var db = createDataBaseConnection(true))
            {
                var providerhelper = new Providers(db);
                var all_providers = await providerhelper.getEndpointsLocal();
                // Deferred query over all_providers, enumerated twice: here to collect UIDs and at
                // the end to delete the providers.
                var providers_disabled = all_providers.Where(reg=>reg.Enabled==false);
                var uids_to_delete = new List<string>();
                foreach(var p in providers_disabled)
                {
                    uids_to_delete.Add(p.Uid);
                }
                // With no disabled provider, nothing is queried or deleted and the method returns
                // 0.
                if (uids_to_delete.Count > 0)
                {
                    // A single query covers all disabled providers at once through an IN filter on
                    // UIDProvider.
                    var appointments = await db.Statement.selectAsync<DTOAppointmentBase>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOAppointmentBase.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    // Appointments go through DeleteAppointment so their image files and child
                    // rows are removed too, not just the appointment rows.
                    if (appointments.Count > 0)
                    {
                        var appointmentshelper = new Appointments(db);
                        foreach (var a in appointments)
                        {
                            if (await appointmentshelper.DeleteAppointment(a))
                            {
                                result++;
                            }
                        }
                    }
                    // The remaining provider-owned tables are cleared with one IN-filtered delete
                    // each; their results are ignored and do not affect the returned count.
                    await db.Statement.deleteAsync<DTOInjured>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOInjured.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    await db.Statement.deleteAsync<DTOGuild>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOGuild.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    await db.Statement.deleteAsync<DTOScale>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOScale.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    await db.Statement.deleteAsync<DTOVehicle>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOVehicle.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    await db.Statement.deleteAsync<DTOEmploy>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOEmploy.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    await db.Statement.deleteAsync<DTOMaterial>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOMaterial.UIDProvider),
                                Type = EFilterType.In,
                                ObjectValue = uids_to_delete
                            }
                        }
                    });
                    // Providers are removed last, after every row that refers to them by
                    // UIDProvider.
                    foreach(var p in providers_disabled)
                    {
                        await providerhelper.Delete(p);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true only when every delete call reported true. Because &amp;&amp;
        /// short-circuits, once result turns false the later deleteAsync calls are not made: with
        /// three details where the second delete returns false, the third detail, the phones, the
        /// DTOResponseThird rows and the appointment itself stay in the database.
        /// </summary>
        private async Task<bool> DeleteAppointment(DTOAppointmentBase a)
        {
            bool result = true;
            using (var db = createDataBaseConnection(true))
            {
                // Details are loaded once and used twice: first to find image files, then to
                // delete every detail row.
                var details = await db.Statement.selectAsync<DTOAppointmentDetail>(new StatementOptions()
                {
                    Filters = new List<Filter>()
                            {
                                new Filter()
                                {
                                    Name = nameof(DTOAppointmentDetail.RefAppointment),
                                    Type = EFilterType.Equal,
                                    ObjectValue = a.ID
                                }
                            }
                });
                // Only details of type Image have files on disk to remove.
                foreach (var a_and in details.Where(reg => reg.Type == EAppointmentDetailType.Image))
                {
                    // Image details carry the file name in ValueDetailImage; the full path is
                    // ImagePath concatenated directly with that name.
                    DTOAppointmentDetailImage img = a_and.ValueDetailImage;
                    dataaccess.Path path = new dataaccess.Path();
                    string path_file = path.ImagePath + img.Name;
                    // Files already gone are skipped, so a missing image does not stop the
                    // cleanup; file deletion happens before any row is removed and is not undone
                    // if a later delete fails.
                    if (File.Exists(path_file))
                    {
                        File.Delete(path_file);
                    }
                }
                foreach (var a_and in details)
                {
                    // Each detail row is deleted individually, passing the entity itself rather
                    // than a filter.
                    result = result && await db.Statement.deleteAsync(a_and);
                }
                var phones = await db.Statement.selectAsync<DTOPhone>(new StatementOptions()
                {
                    Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOPhone.RefAppointment),
                                Type = EFilterType.Equal,
                                ObjectValue = a.ID
                            }
                        }
                });
                foreach (var p in phones)
                {
                    result = result && await db.Statement.deleteAsync(p);
                }
                var thirds = await db.Statement.selectAsync<DTOResponseThird>(new StatementOptions()
                {
                    Filters = new List<Filter>()
                        {
                            new Filter()
                            {
                                Name = nameof(DTOResponseThird.RefAppointment),
                                Type = EFilterType.Equal,
                                ObjectValue = a.ID
                            }
                        }
                });
                foreach (var p in thirds)
                {
                    result = result && await db.Statement.deleteAsync(p);
                }
                // The appointment row goes last, after the rows that reference it through
                // RefAppointment.
                result = result && await db.Statement.deleteAsync(a);
            }
            return result;
        }        

        /// <summary>
        /// Finds the appointment by provider UID and remote ID, sets RequireUpdate to value and
        /// returns the update's result; returns false when no appointment matches.
        /// </summary>
        public async Task<bool> SetRequireUpdate(string uidprovider, int idremote, bool value)
        {
            using (var db = createDataBaseConnection(true))
            {
                var appointment = await db.Statement.selectFirstIfExistsAsync<DTOAppointment>(new StatementOptions()
                {
                    Filters = new List<Filter>()
                    {
                        new Filter()
                        {
                            Name = nameof(DTOAppointmentBase.UIDProvider),
                            ObjectValue = uidprovider,
                            Type = EFilterType.Equal
                        },
                        new Filter()
                        {
                            Name = nameof(DTOAppointmentBase.IDRemote),
                            ObjectValue = idremote,
                            Type = EFilterType.Equal
                        }
                    }
                });

                if (appointment != null)
                {
                    appointment.RequireUpdate = value;
                    return await db.Statement.updateAsync(appointment, true);
                }
                return false;
            }
        }

        /// <summary>
        /// Lists this provider's appointments whose RequireUpdate flag is true, the flag written by
        /// SetRequireUpdate.
        /// </summary>
        public async Task<List<DTOAppointment>> GetAppointmentToRequireUpdate(string uidprovider)
        {
            using (var db = createDataBaseConnection(true))
            {
                return await db.Statement.selectAsync<DTOAppointment>(new StatementOptions()
                {
                    Filters = new List<Filter>()
                            {  new Filter()
                                    {
                                        Name = nameof(DTOAppointmentBase.UIDProvider),
                                        ObjectValue = uidprovider,
                                        Type = EFilterType.Equal
                                    },
                                    new Filter()
                            {
                                Name = nameof(DTOAppointment.RequireUpdate),
                                ObjectValue = true,
                                Type = EFilterType.Equal
                            }
                            }
                });
            }
        }
    }
}
