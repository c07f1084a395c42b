using System;

namespace BelnoLin.Models
{
    /// <summary>
    /// Vehicle record as exchanged with the web API. QRCode is the code printed on the vehicle.
    /// </summary>
    class Vehicle
    {
        public int Id { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public int Year { get; set; }
        public string Color { get; set; }
        public string Plate { get; set; }
        public string Vin { get; set; }
        public string QRCode { get; set; }
    }
}
