// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization), which is not served
// here: bundles are lists of files, rendered as one tag per file, not minified.
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Optimization
{
    public class Bundle
    {
        internal readonly List<string> Files = new List<string>();

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Paths are kept exactly as written: a {version} token or a wildcard is not expanded as
        /// System.Web.Optimization would expand it, so it reaches the page unchanged.
        /// </summary>
        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath)
            : base(virtualPath)
        {
        }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath)
            : base(virtualPath)
        {
        }
    }

    public class BundleCollection
    {
        private readonly Dictionary<string, Bundle> _bundles = new Dictionary<string, Bundle>();

        public void Add(Bundle bundle)
        {
            _bundles[bundle.Path] = bundle;
        }

        // One tag per file of each named bundle; a path that names no bundle stands for itself.
        internal IHtmlString Render(string format, string[] paths)
        {
            Bundle bundle;
            var files = paths.SelectMany(p => _bundles.TryGetValue(p, out bundle) ? bundle.Files : new List<string> { p });
            return new HtmlString(string.Concat(files.Select(f => string.Format(format, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(f))))));
        }
    }

    public static class BundleTable
    {
        private static readonly BundleCollection AllBundles = new BundleCollection();

        public static BundleCollection Bundles
        {
            get { return AllBundles; }
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Bundles.Render("<script src=\"{0}\"></script>\n", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTable.Bundles.Render("<link href=\"{0}\" rel=\"stylesheet\"/>\n", paths);
        }
    }
}
