/*
 * Contract for a record that carries an entity Type and a long UID.
 */
using System;

namespace es.talsaro.utils.auth.rbac
{
    public interface IRecord
    {
        Type EntityType { get; set; }

        long UID { get; set; }
    }
}
