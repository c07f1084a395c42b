/*
 * Defines a defect report model that Json.NET reads and writes by property name. It holds an id,
 * notes, a User, attached files, a long run of Boolean flags, a location and the time the defect
 * was added. Flags missing from incoming JSON stay false.
 */
using System;
using System.Collections.Generic;

namespace BelnoLin.Models
{
    class Defect
    {
        public int Id { get; set; }
        public string Notes { get; set; }
        public User User { get; set; }
        /// <summary>
        /// Declared virtual, so a derived type may override it. It is null unless it is set or
        /// supplied in JSON.
        /// </summary>
        public virtual ICollection<Attachment> Attachments { get; set; }
        /// <summary>
        /// Each Boolean below is an independent flag. Nothing in this class makes one depend on
        /// another.
        /// </summary>
        public Boolean LucesTrasera { get; set; }
        public Boolean SenalesVirar { get; set; }
        public Boolean FocosDelanteros { get; set; }
        public Boolean Reflectores { get; set; }
        public Boolean LiquidoRadiador { get; set; }
        public Boolean DerrameCombustible { get; set; }
        public Boolean DerrameAceite { get; set; }
        public Boolean Fallando { get; set; }
        public Boolean Sobrecalentamiento { get; set; }
        public Boolean Ruidos { get; set; }
        public Boolean Humeando { get; set; }
        public Boolean PresionAceite { get; set; }
        public Boolean Vacia { get; set; }
        public Boolean PresionAire { get; set; }
        public Boolean DesgasteBanda { get; set; }
        public Boolean TuercasAros { get; set; }
        public Boolean Grietas { get; set; }
        public Boolean DerrameGrasa { get; set; }
        public Boolean CajaBateria { get; set; }
        public Boolean Puertas { get; set; }
        public Boolean Enganche { get; set; }
        public Boolean Licencia { get; set; }
        public Boolean Tablilla { get; set; }
        public Boolean DanosCabina { get; set; }
        public Boolean RelojAmperaje { get; set; }
        public Boolean RelojTemperatura { get; set; }
        public Boolean RelojAceite { get; set; }
        public Boolean FrenosServicio { get; set; }
        public Boolean FrenoEstacionamiento { get; set; }
        public Boolean EscapeAire { get; set; }
        public Boolean Tira { get; set; }
        public Boolean AjusteFrenos { get; set; }
        public Boolean SuspensionRoto { get; set; }
        public Boolean TornillosSueltos { get; set; }
        public Boolean TrenRoto { get; set; }
        public Boolean EscapeAceite { get; set; }
        public Boolean NoPrende { get; set; }
        public Boolean NoCarga { get; set; }
        public Boolean NoApaga { get; set; }
        /// <summary>
        /// Corregido and NoAfectan are stored like the other flags. Nothing here ties them to the
        /// item flags above.
        /// </summary>
        public Boolean Corregido { get; set; }
        public Boolean NoAfectan { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it always holds a value. If it is never set, it is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DateAdded { get; set; }
    }
}
