using es.talsaro.utils.app;
using es.talsaro.utils.app.config;
using es.talsaro.utils.app.resolutiontree;
using es.talsaro.utils.auth.rbac;
using es.talsaro.utils.crypt;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Utils
{
    public class LibraryTests
    {
        [Fact]
        public async Task Log_StoresByLevelAndNotifies()
        {
            using (var t = new TempDb())
            {
                var notified = new SemaphoreSlim(0);
                Log.DBHost = t.File;
                Log.LogLevel = new[] { ETypeLog.INFORMATION, ETypeLog.ERROR };
                Log.LogLevelToStore = new[] { ETypeLog.ALL };
                Log.OnWriteCompleted = async (l) => { if (l.Type == ETypeLog.Telemetry) notified.Release(); };
                await Log.createTables(DBMSType.SQLITE);
                await Log.WriteAsync(ETypeLog.INFO, "t", "info", true);
                await Log.WriteAsync(ETypeLog.Debug, "t", "not reported");
                await Log.WriteAsync(ETypeLog.Exception, "t", "failure", true, new InvalidOperationException("boom"));
                Log.Write(ETypeLog.Telemetry, "t", "not stored", true);
                Assert.True(await notified.WaitAsync(5000));
                Assert.Equal(new[] { "info", "failure" }, t.Column("SELECT description FROM logs_daily ORDER BY id").Select(d => d.Split('\n')[0].Trim()));
                await Log.emptyNotErrorLogs();
                Assert.Equal(new[] { ((int)ETypeLog.Error).ToString() }, t.Column("SELECT log_type FROM logs_daily"));
                Log.LogLevelToStore = null;
                Log.Write(ETypeLog.ERROR, "t", "off");
                await Log.emptyLogs();
                Assert.Empty(t.Column("SELECT * FROM logs_daily"));
                Assert.Equal(4, t.Column("SELECT name FROM sqlite_master WHERE name LIKE 'logs_%' AND type = 'table'").Count);
                Log.DBHost = Path.Combine(t.Dir, "missing", "x.db");
                Log.Write(ETypeLog.ERROR, "t", "never throws");
                Log.DBHost = null;
                Log.OnWriteCompleted = null;
            }
        }

        [Fact]
        public void ConfigFile_WrittenShorterReadsBack()
        {
            using (var t = new TempDb())
            {
                var path = Path.Combine(t.Dir, "app.config");
                var config = new ConfigFile(path);
                config.Read();
                config.Sections = new[] { new ConfigFileSection { Name = "server" }, new ConfigFileSection { Name = "display" } };
                config.Write();
                config.Sections = new[] { new ConfigFileSection { Name = "server" } };
                config.Write();
                var read = new ConfigFile(path);
                read.Read();
                Assert.Equal(new[] { "server" }, read.Sections.Select(s => s.Name));
            }
        }

        [Fact]
        public void Token_GeneratesFromTheChosenCharacters()
        {
            Assert.Matches("^[0-9]{30}$", Token.generate(new ConfigToken { Length = 30, Letters = false }));
            Assert.Matches("^[a-z]{30}$", Token.generate(new ConfigToken { Length = 30, Numbers = false }));
            Assert.Matches("^[A-Z]{30}$", Token.generate(new ConfigToken { Length = 30, Numbers = false, UpperCase = true }));
            Assert.Equal(12, Token.generate(12).Length);
        }

        [Fact]
        public async Task CancelToken_NewerTokenTakesControl()
        {
            using (var t = new TempDb())
            {
                var a = new CancelToken(t.Dir, "sync");
                Thread.Sleep(5);
                var b = new CancelToken(t.Dir, "sync");
                Assert.Equal(20, a.Token.Length);
                Assert.True(await a.TakeControl());
                Assert.True(await a.HaveControl());
                Assert.True(await b.TakeControl());
                Assert.False(await a.HaveControl());
                Assert.False(await a.TakeControl());
                await b.MarkAsFinished();
                Assert.True(await a.TakeControl());
            }
        }

        [Fact]
        public async Task NodePosition_StartsAtRootAndWaitsForAnswer()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                await db.Statement.createUpdateTableAsync<NodeRegistry>();
                await db.Statement.insertAsync(new NodeRegistry { ID = 1, IDRoot = 1, IDGoTo = 9, Type = ENodeType.Boolean, Title = "Leak", Text = "Water leak?" });
                await db.Statement.insertAsync(new NodeRegistry { ID = 2, IDFather = 1, Order = 1, Type = ENodeType.End, Text = "Done", IsFinal = true });
                var empty = NodePosition.buildTree(new NodePositionBuilder { Raw = new List<NodeRegistry>() });
                Assert.Equal(EPositionState.Error, empty.next());
                var p = NodePosition.buildTree(new NodePositionBuilder { Raw = await db.Statement.selectAsync<NodeRegistry>() });
                Assert.Null(p.CurrentPosition);
                Assert.Equal(EPositionState.NewPositionAcquired, p.next());
                Assert.Equal((ENodeType.Boolean, "Water leak?"), (p.Type, p.Text));
                Assert.Equal((1, 1, "Leak"), (p.CurrentPosition.ID, p.CurrentPosition.IDRoot, p.CurrentPosition.Title));
                Assert.False(p.cursorIsFinalNode());
                Assert.Equal(EPositionState.NoData, p.next());
                Assert.Equal(EPositionState.NewPositionAcquired, p.previous());
                Assert.Null(p.CurrentPosition);
            }
        }

        private class Order : IRecord
        {
            public Type EntityType { get; set; } = typeof(Order);
            public long UID { get; set; }
        }

        [Fact]
        public async Task AccessController_RolesMembersAndOwners()
        {
            using (var t = new TempDb())
            {
                var cp = new ConnectionParameters { Type = DBMSType.SQLite, File = t.File };
                var access = new ConnectionParameters { Type = DBMSType.SQLite, File = Path.Combine(t.Dir, "access.db") };
                Assert.True(await AccessController.createUpdateDBSchema(access));
                var ac = new AccessController(cp);
                var read = new Operation { Description = "read" };
                Assert.True(await ac.insertOperationAsync(read));
                await Assert.ThrowsAsync<Exception>(() => ac.insertOperationAsync(new Operation { Description = "read" }));
                var role = new Role { Name = "technician" };
                await ac.insertRoleAsync(role);
                var resource = new Resource { Object = "orders", Operation = read };
                await ac.insertResourceAsync(resource);
                role.addSubject(new Subject { ID = 7 });
                role.addSubject(new Subject { ID = 8 });
                await ac.modifyRoleAsync(role);
                var stored = await ac.getRoleByName("technician");
                stored.Subjects.RemoveAll(s => s.ID == 7);
                await ac.modifyRoleAsync(stored);
                Assert.Equal(new[] { 8 }, (await ac.getRoleByName("technician")).Subjects.Select(s => s.ID));
                await Assert.ThrowsAsync<RBACException>(() => ac.getRoleByName("nobody"));
                using (var db = new DBLogic(access))
                    await db.Statement.insertAsync(new Permision { RefRole = role.ID, RefResource = resource.ID });
                Assert.True(await ac.loadPermissionsFromSubjectAsync(new Subject { ID = 8 }));
                Assert.Equal(1, await ac.associateRecordToOwnerAsync(new Order()));
                Assert.Equal(2, await ac.associateRecordToOwnerAsync(new Order()));
            }
        }
    }
}
