// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System.Collections.Generic;

namespace Godot.Collections
{
    public class Array : List<object>
    {
        public Array() { }

        public Array(IEnumerable<object> items) : base(items) { }
    }
}
