/*
 * Registers one script bundle and one stylesheet bundle, each holding a single file, for views to
 * render by bundle path.
 */
using System.Web.Optimization;

namespace WebGardenService
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            bundles.Add(new ScriptBundle("~/bundles/site").Include("~/Scripts/site.js"));
            bundles.Add(new StyleBundle("~/Content/css").Include("~/Content/Site.css"));
        }
    }
}
