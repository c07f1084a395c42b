using System;

namespace BelnoLin.Models
{
    /// <summary>
    /// File attached to one owner: a work order, a vehicle, a user or a defect.
    /// </summary>
    class Attachment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime DateAdded { get; set; }
        public WorkOrder WorkOrder { get; set; }
        public Vehicle Vehicle { get; set; }
        public User User { get; set; }
        public Defect Defect { get; set; }
    }
}
