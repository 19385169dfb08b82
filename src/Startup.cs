/*
 * Marks Startup as the OWIN startup class; its Configuration only sets up authentication.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartup(typeof(WebGardenService.Startup))]

namespace WebGardenService
{
    public partial class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            ConfigureAuth(app);
        }
    }
}
