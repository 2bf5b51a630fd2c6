namespace ZalleDex.Service.BusinessObjects
{
    /// <summary>
    /// Class for the Exhaust Vents of Inlet Nodes
    /// </summary>
    public class NodeExhaustVent
    {
        public int ExhaustVentID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null means no measurement has been taken yet. This is kept separate from a measured
        /// value of 0.
        /// </summary>
        public int? ValueMeasured { get; set; }
        public int ValueDesired { get; set; }
    }
}
