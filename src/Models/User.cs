using System;

namespace BelnoLin.Models
{
    /// <summary>
    /// User account as exchanged with the web API. Id is null or empty until the account is
    /// registered.
    /// </summary>
    class User
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string License { get; set; }
        public string Notes { get; set; }
        public bool Enabled { get; set; }
        public bool Admin { get; set; }
    }
}
