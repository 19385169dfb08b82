// Stand-in for OWIN (Owin, Microsoft.Owin, Microsoft.Owin.Security) and ASP.NET Identity
// (Microsoft.AspNet.Identity, .EntityFramework, .Owin), which are not served here. Only the
// members the site calls; users are kept through EF in AspNetUsers with a salted PBKDF2 hash,
// and the sign-in cookie is ASP.NET's own forms authentication ticket.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Owin
{
    public interface IAppBuilder
    {
        void Use(Action<IOwinContext> middleware);
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class
        {
            // Each factory runs once for every new request context, and nothing here disposes what
            // it makes. ASP.NET Identity's OWIN middleware, unlike this stub, disposes a
            // disposable instance when the request ends.
            app.Use(context => context.Set(createCallback(new IdentityFactoryOptions<T>(), context)));
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }

    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    internal class OwinContext : IOwinContext, IAuthenticationManager, global::Owin.IAppBuilder
    {
        /// <summary>
        /// The startup class runs on the first GetOwinContext call, not at application start as
        /// under the OWIN SystemWeb host.
        /// </summary>
        private static readonly Lazy<OwinContext> Started = new Lazy<OwinContext>(Start);
        private readonly List<Action<IOwinContext>> _middleware = new List<Action<IOwinContext>>();
        private readonly Dictionary<string, object> _environment = new Dictionary<string, object>();
        private readonly HttpContextBase _httpContext;

        private OwinContext(HttpContextBase httpContext)
        {
            _httpContext = httpContext;
        }

        // Runs the Configuration method of the class named by [assembly: OwinStartup], once.
        private static OwinContext Start()
        {
            var app = new OwinContext(null);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (OwinStartupAttribute startup in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                {
                    startup.StartupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup.StartupType), new object[] { app });
                }
            }
            return app;
        }

        internal static IOwinContext For(HttpContextBase httpContext)
        {
            var context = new OwinContext(httpContext);
            Started.Value._middleware.ForEach(middleware => middleware(context));
            return context;
        }

        public void Use(Action<IOwinContext> middleware)
        {
            _middleware.Add(middleware);
        }

        public IAuthenticationManager Authentication
        {
            get { return this; }
        }

        public T Get<T>(string key)
        {
            object value;
            return _environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            _environment[key] = value;
            return this;
        }

        public void SignIn(string userName, bool isPersistent)
        {
            _httpContext.Response.Cookies.Add(FormsAuthentication.GetAuthCookie(userName, isPersistent));
        }

        public void SignOut()
        {
            _httpContext.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, "") { Expires = DateTime.Now.AddYears(-1) });
        }
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        void SignIn(string userName, bool isPersistent);
        void SignOut();
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var owinContext = context.Items["owin.Context"] as IOwinContext;
            if (owinContext == null)
            {
                owinContext = OwinContext.For(context);
                context.Items["owin.Context"] = owinContext;
            }
            return owinContext;
        }
    }
}

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            // Succeeded here simply means no errors, so a result made with no arguments succeeds.
            // ASP.NET Identity's public constructor always builds a failed result, and success
            // comes from IdentityResult.Success.
            Errors = errors;
        }

        public bool Succeeded
        {
            get { return !Errors.Any(); }
        }

        public IEnumerable<string> Errors { get; private set; }
    }

    public interface IUserStore<TUser>
    {
        Task CreateAsync(TUser user);
        Task<TUser> FindByNameAsync(string userName);
    }

    public class UserManager<TUser> where TUser : EntityFramework.IdentityUser
    {
        private const int SaltSize = 16, HashSize = 32, Iterations = 10000;
        private readonly IUserStore<TUser> _store;

        public UserManager(IUserStore<TUser> store)
        {
            _store = store;
        }

        public Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            return Task.FromResult(Create(user, password));
        }

        public IdentityResult Create(TUser user, string password)
        {
            if (string.IsNullOrWhiteSpace(user.UserName))
            {
                return new IdentityResult("Name cannot be empty.");
            }
            if (string.IsNullOrEmpty(password))
            {
                return new IdentityResult("Password cannot be empty.");
            }
            if (_store.FindByNameAsync(user.UserName).Result != null)
            {
                return new IdentityResult("Name " + user.UserName + " is already taken.");
            }
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                user.PasswordHash = Convert.ToBase64String(pbkdf2.Salt.Concat(pbkdf2.GetBytes(HashSize)).ToArray());
            }
            _store.CreateAsync(user).Wait();
            return new IdentityResult();
        }

        public Task<TUser> FindAsync(string userName, string password)
        {
            var user = _store.FindByNameAsync(userName).Result;
            if (user == null || string.IsNullOrEmpty(password))
            {
                return Task.FromResult<TUser>(null);
            }
            var stored = Convert.FromBase64String(user.PasswordHash);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, stored.Take(SaltSize).ToArray(), Iterations))
            {
                return Task.FromResult(pbkdf2.GetBytes(HashSize).SequenceEqual(stored.Skip(SaltSize)) ? user : null);
            }
        }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
        }
    }

    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        private readonly DbContext _context;

        public UserStore(DbContext context)
        {
            _context = context;
        }

        public Task CreateAsync(TUser user)
        {
            _context.Set<TUser>().Add(user);
            return Task.FromResult(_context.SaveChanges());
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return Task.FromResult(_context.Set<TUser>().FirstOrDefault(u => u.UserName == userName));
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T>
    {
    }

    public enum SignInStatus
    {
        Success,
        Failure
    }

    public static class OwinContextExtensions
    {
        public static T Get<T>(this IOwinContext context)
        {
            return context.Get<T>(typeof(T).FullName);
        }

        public static IOwinContext Set<T>(this IOwinContext context, T value)
        {
            return context.Set(typeof(T).FullName, value);
        }

        public static TManager GetUserManager<TManager>(this IOwinContext context)
        {
            return context.Get<TManager>();
        }
    }

    public class SignInManager<TUser, TKey> where TUser : EntityFramework.IdentityUser
    {
        private readonly UserManager<TUser> _userManager;
        private readonly IAuthenticationManager _authenticationManager;

        public SignInManager(UserManager<TUser> userManager, IAuthenticationManager authenticationManager)
        {
            _userManager = userManager;
            _authenticationManager = authenticationManager;
        }

        /// <summary>
        /// rememberBrowser is ignored, and the sign-in is a forms authentication cookie for the
        /// user name rather than an OWIN claims identity as in ASP.NET Identity.
        /// </summary>
        public Task SignInAsync(TUser user, bool isPersistent, bool rememberBrowser)
        {
            _authenticationManager.SignIn(user.UserName, isPersistent);
            return Task.FromResult(0);
        }

        /// <summary>
        /// shouldLockout is ignored, and only Success or Failure comes back. ASP.NET Identity also
        /// counts failed attempts when asked and can return LockedOut or RequiresVerification.
        /// </summary>
        public Task<SignInStatus> PasswordSignInAsync(string userName, string password, bool isPersistent, bool shouldLockout)
        {
            var user = _userManager.FindAsync(userName, password).Result;
            if (user == null)
            {
                return Task.FromResult(SignInStatus.Failure);
            }
            _authenticationManager.SignIn(user.UserName, isPersistent);
            return Task.FromResult(SignInStatus.Success);
        }
    }
}
