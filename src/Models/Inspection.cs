/*
 * Models one inspection with Miles, the Vehicle and User, a type string and a set of Boolean check
 * results. It also holds an optional linked Defect and the signature state.
 */
using System;

namespace BelnoLin.Models
{
    class Inspection
    {
        public int Id { get; set; }
        public int Miles { get; set; }
        public virtual Vehicle Vehicle { get; set; }
        public User User { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Nullable, so an inspection can carry no defect id. Defect holds the related object
        /// itself.
        /// </summary>
        public int? Defect_Id { get; set; }
        public virtual Defect Defect { get; set; }
        public DateTime DateAdded { get; set; }
        public string Location { get; set; }
        public bool Luces { get; set; }
        public bool Gomas { get; set; }
        public bool Aros { get; set; }
        public bool Enganche { get; set; }
        public bool Bocina { get; set; }
        public bool Frenos { get; set; }
        public bool FrenoMano { get; set; }
        public bool Whiper { get; set; }
        public bool Steering { get; set; }
        public bool Emergencias { get; set; }
        public bool Retrovisores { get; set; }

        public bool Signed { get; set; }      
        /// <summary>
        /// Not nullable, so it holds DateTime.MinValue unless it is set, even while Signed is
        /// false.
        /// </summary>
        public DateTime DateSigned { get; set; }
    }
}
