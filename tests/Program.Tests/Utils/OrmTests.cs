using es.talsaro.utils.app;
using es.talsaro.utils.dataaccess;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Utils
{
    [DBTable(Name = "items")]
    public class ItemKeys
    {
        [DBForeignKey(Name = "fk_scope"), DBIndex(Name = "by_scope"), DBFilter(Name = "ItemScope")]
        [DBField(FieldName = "scope", Type = ParamType.Text, IsPrimaryKey = true)]
        public string Scope { get; set; }
        [DBField(FieldName = "num", Type = ParamType.Int, IsPrimaryKey = true)]
        public int Num { get; set; }
    }

    public enum Color { Red, Green, Blue }

    [DBTable(Name = "items")]
    public class Item : ItemKeys, ISynchronizableRow
    {
        [DBField(FieldName = "name", Type = ParamType.Varchar, AllowNull = false, DefaultValue = "")]
        [DBIndex(Name = "by_name_flag")]
        public string Name { get; set; }
        [DBField(FieldName = "note", Type = ParamType.TEXT, DefaultValue = "none", IsSyncrhonizable = false)]
        public string Note { get; set; }
        [DBField(FieldName = "state", Type = ParamType.INT, NullValueForInt = int.MinValue)]
        public int State { get; set; }
        [DBField(FieldName = "color", Type = ParamType.Int32)]
        internal Color Color { get; set; }
        [DBField(FieldName = "flag", Type = ParamType.BOOLEAN), DBIndex(Name = "by_name_flag")]
        public bool Flag { get; set; }
        [DBField(FieldName = "at", Type = ParamType.DateTime)]
        public DateTime At { get; set; }
        public string UpdateState { get; set; }
    }

    [DBTable(Name = "notes")]
    public class Note
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        public int ID { get; set; }
        [DBField(FieldName = "text", Type = ParamType.String)]
        public string Text { get; set; }
    }

    [DBTable(Name = "settings")]
    public class Setting : KeyValue
    {
    }

    public sealed class TempDb : IDisposable
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("utils").FullName;
        public string File => Path.Combine(Dir, "test.db");
        public DBLogic Open() => new DBLogic(DBMSType.SQLITE, DBLogic.createStringConnection(DBMSType.SQLITE, File, "", "", "", 0), null, false);
        public List<string> Column(string sql, int col = 0)
        {
            using (var c = new SqliteConnection("Data Source=" + File))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                var l = new List<string>();
                using (var r = cmd.ExecuteReader()) while (r.Read()) l.Add(Convert.ToString(r.GetValue(col)));
                return l;
            }
        }
        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(Dir, true);
        }
    }

    public class OrmTests
    {
        private static Item item(string scope, int num, string name) => new Item { Scope = scope, Num = num, Name = name, Note = "n" + num };

        [Fact]
        public async Task Schema_FromAttributes_KeysIndexesAndAddedColumns()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                Assert.True(await db.Statement.createUpdateTableAsync<ItemKeys>());
                Assert.True(db.Statement.createUpdateTable<Item>());
                Assert.Equal(new[] { "scope", "num", "name", "note", "state", "color", "flag", "at" }, t.Column("PRAGMA table_info(items)", 1));
                Assert.Equal(new[] { "1", "2" }, t.Column("PRAGMA table_info(items)", 5).Where(v => v != "0"));
                Assert.Contains("items_by_scope", t.Column("PRAGMA index_list(items)", 1));
                Assert.Equal(new[] { "name", "flag" }, t.Column("PRAGMA index_info(items_by_name_flag)", 2));
                await db.Statement.createUpdateTableAsync<Note>();
                var a = new Note { Text = "a" };
                var b = new Note { Text = "b" };
                await db.Statement.insertAsync(a);
                await db.Statement.insertAsync(b);
                Assert.Equal((1, 2, 2), (a.ID, b.ID, db.Statement.lastID));
            }
        }

        [Fact]
        public async Task Select_WhereOrderLimitAndFilters()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                db.Statement.createUpdateTable<Item>();
                foreach (var i in new[] { item("a", 1, "x"), item("a", 2, "y"), item("b", 3, "z") })
                    await db.Statement.insertAsync(i);
                var s = db.Statement;
                Assert.Equal(new[] { 2, 1 }, (await s.selectAsync<Item>(" AND scope = @s", "num DESC", new List<StatementParameter> { new StatementParameter("@s", ParamType.PARAM_STRING, "a") })).Select(i => i.Num));
                Assert.Equal(new[] { 2 }, (await s.selectAsync<Item>("", "num", null, 1, 1)).Select(i => i.Num));
                Assert.Null(await s.selectFirstIfExistsAsync<Item>("scope = 'c'"));
                Assert.Equal("z", s.selectFirstIfExists<Item>("num = 3", "").Name);
                Func<Filter[], List<int>> f = (fs) => s.selectAsync<Item>(new StatementOptions { Filters = fs.ToList() }).Result.Select(i => i.Num).ToList();
                Assert.Equal(new[] { 1, 2 }, f(new[] { new Filter { Name = "ItemScope", ObjectValue = "a" } }));
                Assert.Equal(new[] { 3 }, f(new[] { new Filter { Name = "Scope", Type = EFilterType.Distinct, ObjectValue = "a" } }));
                Assert.Equal(new[] { 1, 3 }, f(new[] { new Filter { Name = "num", Type = EFilterType.IN, ObjectValue = new List<int> { 1, 3 } } }));
                Assert.Empty(f(new[] { new Filter { Name = "num", Type = EFilterType.In, ObjectValue = new List<int>() } }));
                Assert.Equal(new[] { 2 }, f(new[] { new Filter { Name = "ItemScope", Type = EFilterType.And, ObjectValue = "a" }, new Filter { Name = "Name", Type = EFilterType.Like, ObjectValue = "y%" } }));
                Assert.Equal(1, await s.deleteAsync<Item>(new StatementOptions { Filters = new List<Filter> { new Filter { Name = "num", Type = EFilterType.Greater, ObjectValue = 2 } } }));
            }
        }

        [Fact]
        public async Task Rows_UpdateDeleteLoadAndValueConversion()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                var s = db.Statement;
                await s.createUpdateTableAsync<Item>();
                await s.createUpdateTableAsync<Note>();
                var at = new DateTime(2024, 5, 6, 7, 8, 9);
                var x = new Item { Scope = "a", Num = 1, Name = null, Note = null, State = int.MinValue, Color = Color.Blue, Flag = true, At = at };
                await s.insertAsync(x);
                Assert.Equal(new[] { "", "none", "" }, new[] { t.Column("SELECT name FROM items")[0], t.Column("SELECT note FROM items")[0], t.Column("SELECT state FROM items")[0] });
                var y = await s.selectFirstIfExistsAsync<Item>();
                Assert.Equal((int.MinValue, Color.Blue, true, at), (y.State, y.Color, y.Flag, y.At));
                y.Name = "changed";
                y.State = 4;
                Assert.True(await s.updateAsync(objSource: y, throwchanges: true));
                var z = new Item { Scope = "a", Num = 1 };
                Assert.True(await s.loadAsync(z));
                Assert.Equal(("changed", 4), (z.Name, z.State));
                await s.insertAsync(new Note { Text = "k" });
                Assert.Equal(1, await s.getIDAsync<Note>("text = @t", new List<StatementParameter> { new StatementParameter("@t", ParamType.String, "k") }));
                Assert.Equal(Int32.MinValue, await s.getIDAsync<Note>("text = 'none'", null));
                Assert.True(await s.deleteAsync(z));
                Assert.False(await s.loadAsync(z));
                await s.insertAsync(item("b", 1, "q"));
                await s.insertAsync(item("b", 2, "q"));
                Assert.Equal(2, await s.deleteAsync<Item>(fwhere: "name = 'q'", fparams: null));
                await s.emptyTableAsync<Note>();
                Assert.Empty(await s.selectAsync<Note>());
            }
        }

        [Fact]
        public async Task SynchronizeList_UpdatesInsertsAndDeletesWithinScope()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                var s = db.Statement;
                await s.createUpdateTableAsync<Item>();
                foreach (var i in new[] { item("a", 1, "old"), item("a", 2, "gone"), item("b", 1, "other") })
                    await s.insertAsync(i);
                var list = new List<Item> { item("a", 1, "new"), item("a", 3, "added") };
                list.ForEach(i => i.Note = "x");
                var report = new DataReport(0);
                await s.synchronizeListAsync(tablename: "fk_scope", items: list, throwchanges: true, report: report);
                var rows = (await s.selectAsync<Item>("", "scope, num")).Select(i => i.Scope + i.Num + i.Name + i.Note);
                Assert.Equal(new[] { "a1newn1", "a3addedx", "b1othern1" }, rows);
                Assert.Equal(new[] { "updated", "inserted" }, list.Select(i => i.UpdateState));
                Assert.Equal(2, await report.getCounter());
                await s.synchronizeListAsync(new SynchronizeListOptions<Item> { ForeignKey = "fk_scope", List = new List<Item> { item("b", 5, "") }, DeleteIfNotExists = false });
                Assert.Equal(2, (await s.selectAsync<Item>("scope = 'b'")).Count);
            }
        }

        [Fact]
        public async Task Transactions_CommitOrRollBackForTheirOwner()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            using (var other = t.Open())
            {
                var s = db.Statement;
                await s.createUpdateTableAsync<Note>();
                object owner = new object();
                Assert.True(s.beginTransaction(owner));
                Assert.False(s.beginTransaction(new object()));
                await s.insertAsync(new Note { Text = "rolled back" });
                Assert.False(s.acceptTransaction(new object()));
                Assert.True(s.refuseTransaction(owner));
                s.beginTransaction(owner);
                await s.insertAsync(new Note { Text = "kept" });
                Assert.Empty(await other.Statement.selectAsync<Note>());
                s.acceptTransaction(owner);
                Assert.Equal(new[] { "kept" }, (await other.Statement.selectAsync<Note>()).Select(n => n.Text));
                Assert.False(s.acceptTransaction(null));
            }
        }

        [Fact]
        public async Task KeyValueTable_StoresOneRowPerKey()
        {
            using (var t = new TempDb())
            using (var db = t.Open())
            {
                var kv = new KeyValueTable<Setting>(db.Statement, true, true);
                Assert.Equal("settings", kv.Table);
                Assert.True(kv.FirstLoad.ValueBool);
                kv.FirstLoad = new Setting { Key = "first load", ValueBool = false };
                Assert.False(kv.FirstLoad.ValueBool);
                Assert.Equal("", kv.getOrCreate("color").Value);
                kv.modify(new Setting { Key = "color", Value = "red" });
                Assert.True(await kv.modifyAsync(new Setting { Key = "size", ValueInt = 3 }));
                Assert.Equal(new[] { "first load:false", "color:red", "size:3" }, (await kv.getTableAsync()).Select(r => r.Key + ":" + r.Value));
            }
        }
    }
}
