/*
 * Holds account details for one user, including an Admin flag, an optional LastAgreeDate and the
 * LastVehicle.
 */
using System;

namespace BelnoLin.Models
{
    class UserInfo
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Id { get; set; }
        public Boolean HasRegistered { get; set; }
        public Boolean Admin { get; set; }
        public string LoginProvider { get; set; }
        public DateTime? LastAgreeDate { get; set; }
        public Vehicle LastVehicle { get; set; }

    }
}
