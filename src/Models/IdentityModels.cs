/*
 * Extends the Identity user with its company's Guid and gives the Identity context, on
 * DefaultConnection, a factory the OWIN pipeline calls once per request.
 */
using System;
using Microsoft.AspNet.Identity.EntityFramework;

namespace WebGardenService.Models
{
    public class ApplicationUser : IdentityUser
    {
        public Guid CompanyGuid { get; set; }
    }

    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base("DefaultConnection")
        {
        }

        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }
}
