/*
 * Registers per-request factories for the identity database context, the user manager and the
 * sign-in manager, in that order, because each later factory reads the earlier objects.
 */
using Owin;
using WebGardenService.Models;

namespace WebGardenService
{
    public partial class Startup
    {
        public void ConfigureAuth(IAppBuilder app)
        {
            app.CreatePerOwinContext(ApplicationDbContext.Create);
            app.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);
            app.CreatePerOwinContext<ApplicationSignInManager>(ApplicationSignInManager.Create);
        }
    }
}
