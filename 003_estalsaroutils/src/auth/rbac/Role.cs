/*
 * Role row with an in-memory list of subjects, which AccessController fills and compares by
 * subject id.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace es.talsaro.utils.auth.rbac
{
    [DBTable(Name = "roles")]
    public class Role
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true, IsAutoincrement = true)]
        public int ID { get; set; }
        [DBField(FieldName = "name", Type = ParamType.String)]
        public String Name { get; set; }
        /// <summary>
        /// Ignores null and any subject whose ID is already listed.
        /// </summary>
        public void addSubject(Subject s)
        {
            if (s != null)
                if (Subjects.Where(sub => sub.ID == s.ID).Count() == 0)
                    Subjects.Add(s);
        }
        public bool contains(Subject s)
        {
            return Subjects.Where(subject => subject.ID == s.ID).Count() > 0;
        }
        /// <summary>
        /// Not a DB field; its contents come from addSubject.
        /// </summary>
        internal List<Subject> Subjects { get; private set; } = new List<Subject>();
    }
}
