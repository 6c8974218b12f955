/*
 * Manages role-based access data kept in a SQLite file named access.db next to the given database
 * file. A static method creates or updates the tables. Instance methods insert operations, roles
 * and resources with duplicate checks, read and modify roles and their subjects, load one
 * subject's permissions into memory, and register records with an owner and a new unique ID. Each
 * method opens its own DBLogic on the stored connection parameters, and the insert methods run
 * inside a transaction that is refused when an exception escapes. Loaded permissions stay on the
 * instance, and getSubject reads them to find a default record owner.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.utils.auth.rbac
{
    public class AccessController
    {
        /// <summary>
        /// Only SQLite is handled: the access database goes in the same directory as cp.File, so
        /// data/app.db gives data/access.db. Any other type leaves _cp null.
        /// </summary>
        public AccessController(ConnectionParameters cp)
        {
            if (cp.Type == DBMSType.SQLite)
            {
                this._cp = new ConnectionParameters();
                this._cp.File = Path.Combine(new FileInfo(cp.File).Directory.FullName, "access.db");
                this._cp.Type = DBMSType.SQLite;
            }
            else
            {
                this._cp = null;
            }
        }

        /// <summary>
        /// Static, so UID allocation is serialized across all instances in this process.
        /// </summary>
        private static SemaphoreSlim Semaphore { get; set; } = new SemaphoreSlim(1);

        private ConnectionParameters _cp;
        /// <summary>
        /// Filled by loadPermissionsFromSubjectAsync; null until then.
        /// </summary>
        private List<Permision> _permissions;

        /// <summary>
        /// Tables are created in a fixed order, and the chain stops at the first false. The
        /// transaction is accepted after the chain whatever its outcome, so the result only says
        /// whether all eight steps returned true. An exception refuses the transaction and is
        /// rethrown.
        /// </summary>
        public static async Task<bool> createUpdateDBSchema(ConnectionParameters cp)
        {
            bool ret = false;
            using (var dblogic = new DBLogic(cp))
            {
                object trans = new object();
                dblogic.Statement.beginTransaction(trans);
                try
                {
                    if (await dblogic.Statement.createUpdateTableAsync<Operation>())
                        if (await dblogic.Statement.createUpdateTableAsync<Permision>())
                            if (await dblogic.Statement.createUpdateTableAsync<Resource>())
                                if (await dblogic.Statement.createUpdateTableAsync<Role>())
                                    if (await dblogic.Statement.createUpdateTableAsync<RoleSubject>())
                                        if (await dblogic.Statement.createUpdateTableAsync<Counter>())
                                            if (await dblogic.Statement.createUpdateTableAsync<Entity>())
                                                if (await dblogic.Statement.createUpdateTableAsync<Record>())
                                                    ret = true;
                    dblogic.Statement.acceptTransaction(trans);
                }
                catch
                {
                    dblogic.Statement.refuseTransaction(trans);
                    throw;
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads in order: the subject's role links, then those roles, each given the subject. Next
        /// come all operations, and all resources with each one linked to its operation. Last come
        /// the permissions of the subject's roles, with their role and resource objects attached.
        /// Throws when the role-link query returns null.
        /// </summary>
        public async Task<bool> loadPermissionsFromSubjectAsync(Subject subject)
        {

            using (var dblogic = new DBLogic(this._cp))
            {
                object trans = new object();
                dblogic.Statement.beginTransaction(trans);
                try
                {
                    var role_subject = await dblogic.Statement.selectAsync<RoleSubject>("ref_subject = " + subject.ID);
                    if (role_subject != null)
                    {
                        List<string> ids = new List<string>(role_subject.Count);
                        foreach (var rs in role_subject)
                        {
                            ids.Add(rs.RefRole.ToString());
                        }
                        var roles = await dblogic.Statement.selectAsync<Role>("id IN (" + Utils.buildInString(ids.ToArray()) + ")");
                        foreach (var r in roles)
                        {
                            r.addSubject(subject);
                        }
                        var operations = await dblogic.Statement.selectAsync<Operation>();
                        var resources = await dblogic.Statement.selectAsync<Resource>();
                        foreach (var rs in resources)
                        {
                            rs.Operation = operations.Where(o => o.ID == rs.RefOperation).FirstOrDefault();
                        }
                        this._permissions = await dblogic.Statement.selectAsync<Permision>("ref_role IN (" + Utils.buildInString(ids.ToArray()) + ")");
                        foreach (var p in this._permissions)
                        {
                            p.Role = roles.Where(r => r.ID == p.RefRole).FirstOrDefault();
                            p.Resource = resources.Where(r => r.ID == p.RefResource).FirstOrDefault();
                        }
                        return true;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                finally
                {
                    // The transaction is refused here on success as well as on failure, so nothing
                    // done by this method is committed.
                    dblogic.Statement.refuseTransaction(trans);
                }
            }
        }

        /// <summary>
        /// Blank descriptions are rejected before any database work, and a description already
        /// stored also throws.
        /// </summary>
        public async Task<bool> insertOperationAsync(Operation o)
        {
            if (string.IsNullOrWhiteSpace(o.Description))
                throw new Exception("Operation's name must have more than 0 characteres");
            using (var dblogic = new DBLogic(this._cp))
            {
                object trans = new object();
                dblogic.Statement.beginTransaction(trans);
                try
                {
                    if (!(await dblogic.Statement.selectFirstIfExistsAsync<Operation>("description = @d",
                        null, new List<StatementParameter> { new StatementParameter("@d", ParamType.String, o.Description) }) != null)) {

                        // Commit happens only after a successful insert; the duplicate exception
                        // below also reaches the catch and is refused there.
                        if (await dblogic.Statement.insertAsync(o))
                        {
                            dblogic.Statement.acceptTransaction(trans);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        throw new Exception("Operation's name exists");
                }
                catch
                {
                    dblogic.Statement.refuseTransaction(trans);
                    throw;
                }
            }            

        }
        /// <summary>
        /// Same pattern as insertOperationAsync, with uniqueness on the role name.
        /// </summary>
        public async Task<bool> insertRoleAsync(Role r)
        {
            if (string.IsNullOrWhiteSpace(r.Name))
                throw new Exception("Role's name must have more than 0 characteres");
            using (var dblogic = new DBLogic(this._cp))
            {
                object trans = new object();
                dblogic.Statement.beginTransaction(trans);
                try
                {
                    if (!(await dblogic.Statement.selectFirstIfExistsAsync<Role>("name = @n",
                        null, new List<StatementParameter> { new StatementParameter("@n", ParamType.String, r.Name) }) != null))
                    {

                        if (await dblogic.Statement.insertAsync(r))
                        {
                            dblogic.Statement.acceptTransaction(trans);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        throw new Exception("Role's name exists");
                }
                catch
                {
                    dblogic.Statement.refuseTransaction(trans);
                    throw;
                }
            }
        }

        /// <summary>
        /// A resource is a duplicate only when both its object text and its operation id match a
        /// stored row, so one object may appear once per operation.
        /// </summary>
        public async Task<bool> insertResourceAsync(Resource r)
        {
            if (string.IsNullOrWhiteSpace(r.Object))
                throw new Exception("Resource's object must have more than 0 characteres");
            using (var dblogic = new DBLogic(this._cp))
            {
                object trans = new object();
                dblogic.Statement.beginTransaction(trans);
                try
                {
                    if (!(await dblogic.Statement.selectFirstIfExistsAsync<Resource>("object = @n AND ref_operation = " + r.RefOperation,
                        null, new List<StatementParameter> { new StatementParameter("@n", ParamType.String, r.Object) }) != null))
                    {

                        if (await dblogic.Statement.insertAsync(r))
                        {
                            dblogic.Statement.acceptTransaction(trans);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        throw new Exception("Resource exists");
                }
                catch
                {
                    dblogic.Statement.refuseTransaction(trans);
                    throw;
                }
            }
        }

        /// <summary>
        /// Throws RBACException when no role has this name. Subjects are attached with their ID
        /// only and an empty Name.
        /// </summary>
        public async Task<Role> getRoleByName(string name)
        {
            using (var dblogic = new DBLogic(this._cp))
            {
                var role = await dblogic.Statement.selectFirstIfExistsAsync<Role>("name = @n",
                        null, new List<StatementParameter> { new StatementParameter("@n", ParamType.String, name) });
                if (role == null)
                    throw new RBACException("Role " + name + " not exists");
                var relations = await dblogic.Statement.selectAsync<RoleSubject>("ref_role = " + role.ID);
                foreach (var rs in relations)
                {
                    role.addSubject(new Subject { ID = rs.RefSubject, Name = "" });
                }
                return role;
            }
        }

        /// <summary>
        /// The role must exist with both this id and this name. Its in-memory Subjects become
        /// RoleSubject rows, which synchronizeListAsync applies under the foreign key on ref_role,
        /// so the stored links follow the list.
        /// </summary>
        public async Task<bool> modifyRoleAsync(Role r)
        {
            using (var dblogic = new DBLogic(this._cp))
            {
                if (await dblogic.Statement.selectFirstIfExistsAsync<Role>("name = @n AND id = " + r.ID,
                        null, new List<StatementParameter> { new StatementParameter("@n", ParamType.String, r.Name) }) == null)
                    throw new RBACException("Role " + r.Name + " not exists");
                List<RoleSubject> list = new List<RoleSubject>(r.Subjects.Count);
                foreach(var s in r.Subjects)
                {
                    list.Add(new RoleSubject { RefRole = r.ID, RefSubject = s.ID });
                }
                await dblogic.Statement.synchronizeListAsync<RoleSubject>("fk_role_has_subject", list, true);
                return true;
            }
        }

     

        /// <summary>
        /// Reads the "UID" counter, keeps its value as the result and stores the value plus one.
        /// Example: with no counter yet it starts at 1, so the first call returns 1 and saves 2.
        /// </summary>
        private async Task<long> getNewUIDAsync()
        {
            await Semaphore.WaitAsync();
            try
            {
                using (var dblogic = new DBLogic(this._cp))
                {
                    var uidcounter = await dblogic.Statement.selectFirstIfExistsAsync<Counter>("name = @n", null,
                        new List<StatementParameter> { new StatementParameter("@n", ParamType.String, "UID") });
                    if (uidcounter == null)
                    {
                        uidcounter = new Counter { Name = "UID", Value = 1 };
                    }
                    var ret = uidcounter.Value;
                    uidcounter.Value++;
                    await dblogic.Statement.insertAsync(uidcounter);
                    return ret;
                }
            }
            finally
            {
                Semaphore.Release();
            }
        }

        /// <summary>
        /// Walks the loaded permissions' roles in order and returns the first subject found; null
        /// when nothing is loaded or none of the roles has subjects.
        /// </summary>
        private Subject getSubject()
        {
            if (this._permissions != null)
            {
                foreach(var p in this._permissions)
                {
                    foreach(var s in p.Role.Subjects)
                    {
                        return s;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the entity up by name and inserts it when missing, then returns its id.
        /// </summary>
        private async Task<int> getIdFromEntityAsync(string name)
        {
            using (var dblogic = new DBLogic(this._cp))
            {


                    var entity = await dblogic.Statement.selectFirstIfExistsAsync<Entity>("name = @n", null,
                        new List<StatementParameter> { new StatementParameter("@n", ParamType.String, name) });
                    if (entity == null)
                    {
                        entity = new Entity { Name = name };
                        await dblogic.Statement.insertAsync(entity);
                    }
                    return entity.ID;

                
            }
        }

        /// <summary>
        /// The owner is s when given; otherwise it is taken from the loaded permissions.
        /// </summary>
        public async Task<long> associateRecordToOwnerAsync(IRecord r, Subject s = null)
        {
            // getSubject returns null when no permissions are loaded, and then no UID is taken.
            var my = s ?? this.getSubject();
            if (my == null)
                throw new RBACException("Record owner not known");
            // The UID and entity tasks start here and are awaited later, so both run at the same
            // time.
            var tuid = this.getNewUIDAsync();
            var tref_ent = this.getIdFromEntityAsync(r.EntityType.Name);
            // Both awaits finish while the record is built, so the UID and entity id are ready
            // before the insert.
            Record rec = new Record
            {
                RefEntity = await tref_ent,
                RefSubject = my.ID,
                UID = await tuid
            };
            // The record is written with a separate DBLogic and no explicit transaction; the
            // caller gets the allocated UID.
            using (var dblogic = new DBLogic(this._cp))
            {
                await dblogic.Statement.insertAsync(rec);
            }
            return rec.UID;
        }
    }
}
