/*
 * Lazy link to an entity that holds its id, the loaded object, or both, and fills in either one
 * from the other on first read. Setting Key clears Value so it is loaded again; setting Value
 * records its Id.
 */
using System;
using Newtonsoft.Json;
using Tallerel.Persistence;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain;

public class ForeignKey<TValue> where TValue : class, IEntity
{
    private int? _key;
    private TValue _value;
    private readonly Func<int, TValue> _keyToValueMapper;

    /// <exception cref="InvalidOperationException">if both Value and Key are null</exception>
    public int Key
    {
        get
        {
            if (!_key.HasValue && _value != null)
            {
                _key = _value.Id;
            }

            return _key.Value;
        }
        set
        {
            _value = null;
            _key = value;
        }
    }

    public TValue Value
    {
        get
        {
            if (_value == null && _key.HasValue)
            {
                // A null result from the mapper is not kept, so the mapper runs again on the next
                // read.
                _value = _keyToValueMapper(_key.Value);
            }

            return _value;
        }
        set
        {
            _value = value;
            _key = _value.Id;
        }
    }

    public ForeignKey(Func<int, TValue> keyToValueMapper)
    {
        _keyToValueMapper = keyToValueMapper;
    }
}
