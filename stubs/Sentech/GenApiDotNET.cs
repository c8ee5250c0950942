// Stand-in for the Sentech camera SDK (Sentech.GenApiDotNET, the camera's feature nodes), which
// cannot be had here: only the members the program calls. The node map keeps its features in
// memory; a value node holds one value whatever the selectors are set to.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sentech.GenApiDotNET
{
    /// <summary>The camera's features, by name.</summary>
    public interface INodeMap
    {
        /// <summary>The node of that name and type; null when there is none.</summary>
        T GetNode<T>(string name) where T : class;
    }

    /// <summary>A node whose value can be given as text.</summary>
    public interface IValue
    {
        void FromString(string value);
    }

    /// <summary>An enumeration: one of its entries is selected.</summary>
    public interface IEnum
    {
        bool IsWritable { get; }
        string StringValue { get; set; }
        long IntValue { get; }
        string[] Entries { get; }
        IEnumEntry GetEntryNode(string name);
        void SetIntValue(long value, bool verify);
    }

    /// <summary>An entry of an enumeration.</summary>
    public interface IEnumEntry
    {
        long Value { get; }
    }

    public interface ICommand
    {
        bool IsWritable { get; }
        void Execute();
    }

    internal class NodeMap : INodeMap
    {
        internal Dictionary<string, object> Nodes { get; } = new Dictionary<string, object>();

        public T GetNode<T>(string name) where T : class
        {
            object node;
            return Nodes.TryGetValue(name, out node) ? node as T : null;
        }
    }

    /// <summary>An entry's value is its place in the list.</summary>
    internal class EnumNode : IEnum, IValue
    {
        private long _Value;

        internal EnumNode(string value, params string[] entries)
        {
            Entries = entries;
            StringValue = value;
        }

        public bool IsWritable => true;
        public string[] Entries { get; }
        public long IntValue => _Value;

        public string StringValue
        {
            get { return Entries[_Value]; }
            set { SetIntValue(GetEntryNode(value).Value, true); }
        }

        public IEnumEntry GetEntryNode(string name)
        {
            int index = Array.IndexOf(Entries, name);
            return index < 0 ? null : new EnumEntry(index);
        }

        public void SetIntValue(long value, bool verify)
        {
            if (value < 0 || Entries.Length <= value)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
            _Value = value;
        }

        public void FromString(string value) => StringValue = value;

        public override string ToString() => StringValue;

        private class EnumEntry : IEnumEntry
        {
            internal EnumEntry(long value) { Value = value; }
            public long Value { get; }
        }
    }

    public class FloatNode : IValue
    {
        internal FloatNode(double value) { Value = value; }
        public double Value { get; set; }
        public void FromString(string value) => Value = double.Parse(value, CultureInfo.InvariantCulture);
        public override string ToString() => Value.ToString("R", CultureInfo.InvariantCulture);
    }

    public class IntegerNode : IValue
    {
        internal IntegerNode(long value) { Value = value; }
        public long Value { get; set; }
        public void FromString(string value) => Value = long.Parse(value, CultureInfo.InvariantCulture);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    internal class CommandNode : ICommand
    {
        private readonly Action _Action;
        internal CommandNode(Action action) { _Action = action; }
        public bool IsWritable => true;
        public void Execute() => _Action();
    }
}
