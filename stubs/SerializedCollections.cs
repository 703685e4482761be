// Stand-in for the SerializedCollections package: its dictionary, which Unity's inspector can show,
// is here a plain Dictionary.
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
