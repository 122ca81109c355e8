/*
 * Declares binding and refresh kinds, plus a serializable Source holding a name and a path string.
 */
using System;

namespace DataBinding
{
    public enum BindingType
    {
        Me = 0,
        Entity = 1,
        Window = 2,
    }

    public enum RefreshType
    {
        FieldChange = 0,
        Heartbeat = 1,
        FrameUpdate = 2,
    }

    [Serializable]
    public struct Source
    {
        public string name;
        public string path;
    }
}
