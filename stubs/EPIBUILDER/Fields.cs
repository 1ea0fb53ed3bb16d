// Stand-in for the capture host's named fields and field sets (EPIBUILDER): an ordered list of
// name/value fields, indexed from 0.
using System;
using System.Collections.Generic;

namespace EPIBUILDER
{
    public interface IGAField
    {
        string Name { get; set; }
        object Value { get; set; }
    }

    public class GAField : IGAField
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public interface IGAFieldSet
    {
        void Add(string bstrName, ref object pvarValue);
        void AddField(IGAField pfield);
        void AddUnique(string bstrName, ref object pvarValue);
        IGAFieldSet Clone();
        int Count { get; }
        IGAField Item(int iitem);
        void Remove(string bstrName);
        void RemoveAll();
        void RemoveIndex(int iitem);
        object _NewEnum { get; }
        object get_Value(string bstrName);
        void set_Value(string bstrName, ref object pvarValue);
    }

    public class GAFieldSetClass : IGAFieldSet
    {
        private readonly List<IGAField> m_fields = new List<IGAField>();

        private IGAField Find(string bstrName)
        { return m_fields.Find(f => string.Equals(f.Name, bstrName, StringComparison.OrdinalIgnoreCase)); }

        public void Add(string bstrName, ref object pvarValue)
        { m_fields.Add(new GAField { Name = bstrName, Value = pvarValue }); }

        public void AddField(IGAField pfield)
        { m_fields.Add(pfield); }

        // Replaces the value of a field of that name, else adds one.
        public void AddUnique(string bstrName, ref object pvarValue)
        {
            IGAField field = Find(bstrName);
            if (field == null)
                Add(bstrName, ref pvarValue);
            else
                field.Value = pvarValue;
        }

        public IGAFieldSet Clone()
        {
            GAFieldSetClass set = new GAFieldSetClass();
            foreach (IGAField f in m_fields)
                set.AddField(new GAField { Name = f.Name, Value = f.Value });
            return set;
        }

        public int Count
        { get { return m_fields.Count; } }

        public IGAField Item(int iitem)
        { return m_fields[iitem]; }

        public void Remove(string bstrName)
        { m_fields.RemoveAll(f => string.Equals(f.Name, bstrName, StringComparison.OrdinalIgnoreCase)); }

        public void RemoveAll()
        { m_fields.Clear(); }

        public void RemoveIndex(int iitem)
        { m_fields.RemoveAt(iitem); }

        public object _NewEnum
        { get { return m_fields.GetEnumerator(); } }

        // A missing name gives null.
        public object get_Value(string bstrName)
        {
            IGAField field = Find(bstrName);
            return (field == null) ? null : field.Value;
        }

        public void set_Value(string bstrName, ref object pvarValue)
        { AddUnique(bstrName, ref pvarValue); }
    }
}
