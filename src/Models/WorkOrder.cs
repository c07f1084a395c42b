/*
 * Models one work order: its number, location, mission text, four Boolean outcome flags, notes,
 * times, attachments, and the linked User, Company and Vehicle.
 */
using System;
using System.Collections.Generic;

namespace BelnoLin.Models
{
    class WorkOrder
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Location { get; set; }
        public string Mission { get; set; } 
        public bool Delivery { get; set; }
        public bool Exchange { get; set; }
        public bool Pickup { get; set; }
        public bool Unsuccesfull { get; set; }
        public string Notes { get; set; }
        public DateTime TimeIn { get; set; }
        /// <summary>
        /// Nullable, unlike TimeIn, so it can stay null while TimeIn always holds a value.
        /// </summary>
        public DateTime? TimeOut { get; set; }
        public DateTime DateAdded { get; set; }
        public ICollection<Attachment> Attachments { get; set; }
        public User User { get; set; }
        public Company Company { get; set; }
        public Vehicle Vehicle { get; set; }

    }
}
