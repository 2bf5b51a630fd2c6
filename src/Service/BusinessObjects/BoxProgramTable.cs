/*
 * Models a box's program table as nested objects: a table holds two zones, each zone holds a mode
 * and three point lists, and each list holds eight time/value points. The table, zone and list
 * classes each have a string indexer that reads or writes a public property by name through
 * reflection, so a caller can pick "Zone2" or "Point5" from text. The Mode and Time setters
 * normalize what they are given by turning it into text and parsing it back.
 */
using System;
using System.Reflection;
using BoxProgramMode = ZalleDex.Helpers.Constants.BoxTypes.BoxProgramMode;

namespace ZalleDex.Service.BusinessObjects
{
    public class BoxProgramTable
    {
        public ZoneProgram Zone1 { get; set; }
        public ZoneProgram Zone2 { get; set; }

        /// <summary>
        /// GetRuntimeProperty returns null for an unknown name, so both accessors then throw
        /// NullReferenceException. SetValue throws if the value does not fit the property's type.
        /// The ZoneProgram and ProgramPointList indexers behave the same way.
        /// </summary>
        public object this[string propertyName]
        {
            get { return this.GetType().GetRuntimeProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetRuntimeProperty(propertyName).SetValue(this, value, null); }
        }
    }

    public class ZoneProgram
    {
        private BoxProgramMode _Mode;
        public BoxProgramMode Mode
        {
            get { return this._Mode; }
            // The value is turned into text, any hyphens are stripped, and the result is parsed
            // back into the enum. Text that Enum.Parse cannot read throws ArgumentException.
            set { this._Mode = (BoxProgramMode)Enum.Parse(typeof(BoxProgramMode), value.ToString().Replace("-", "")); }
        }

        public ProgramPointList WorkWeek { get; set; }
        public ProgramPointList Weekend { get; set; }
        public ProgramPointList Everyday { get; set; }

        public object this[string propertyName]
        {
            get { return this.GetType().GetRuntimeProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetRuntimeProperty(propertyName).SetValue(this, value, null); }
        }
    }

    public class ProgramPointList
    {
        public ProgramPoint Point1 { get; set; }
        public ProgramPoint Point2 { get; set; }
        public ProgramPoint Point3 { get; set; }
        public ProgramPoint Point4 { get; set; }
        public ProgramPoint Point5 { get; set; }
        public ProgramPoint Point6 { get; set; }
        public ProgramPoint Point7 { get; set; }
        public ProgramPoint Point8 { get; set; }

        public object this[string propertyName]
        {
            get { return this.GetType().GetRuntimeProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetRuntimeProperty(propertyName).SetValue(this, value, null); }
        }
    }

    public class ProgramPoint
    {
        private DateTime _Time;
        public DateTime Time
        {
            get { return this._Time; }
            // The round trip uses the current culture's general format, which has no fractional
            // seconds. For example, 07:30:15.250 is stored as 07:30:15. The parsed result also
            // carries DateTimeKind.Unspecified, whatever Kind was assigned.
            set { this._Time = DateTime.Parse(value.ToString()); }
        }
        public int Value { get; set; }
    }

    public class NornetixJSONList
    {
        public System.Collections.Generic.Dictionary<string, NornetixJSON> Profiles;
        public int PINCode { get; set; }
        public string CurrentAppVersion { get; set; }
        public string Platform { get; set; }
        public InstallerInformation InstallerInformation { get; set; }
    }
}
