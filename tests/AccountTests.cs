/*
 * Drives AccountController's actions and checks the results through the Site helpers and
 * ApplicationDbContext. The first test follows one account from start to end. It registers, which
 * must sign in and store a non-empty company Guid and a hash without the plain password. It then
 * logs off, logs in again, and finally tries a wrong password and an unknown email, which must
 * both fail with no one signed in. The second test checks that a taken email and an empty password
 * are refused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using WebGardenService.Controllers;
using WebGardenService.Models;
using Xunit;

namespace WebGardenService.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task RegisterSignsInAndOnlyTheRightPasswordSignsInAgain()
        {
            var register = Site.Controller<AccountController>(null);
            // A fresh Guid in the email keeps this run from colliding with accounts left in the
            // database by earlier runs.
            var email = Guid.NewGuid() + "@example.com";
            Assert.IsType<RedirectToRouteResult>(await register.Register(email, "secret"));
            Assert.Equal(email, Site.SignedIn(register));
            Assert.NotEqual(Guid.Empty, Site.CompanyGuid(email));
            Assert.DoesNotContain("secret", new ApplicationDbContext().Users.Single(u => u.UserName == email).PasswordHash);

            var logOff = Site.Controller<AccountController>(email);
            logOff.LogOff();
            Assert.Null(Site.SignedIn(logOff));

            var login = Site.Controller<AccountController>(null);
            Assert.IsType<RedirectToRouteResult>(await login.Login(email, "secret", null));
            Assert.Equal(email, Site.SignedIn(login));

            var wrong = Site.Controller<AccountController>(null);
            Assert.Equal("Invalid login attempt.", ((ViewResult)await wrong.Login(email, "wrong", null)).ViewBag.Message);
            Assert.Null(Site.SignedIn(wrong));
            var unknown = Site.Controller<AccountController>(null);
            Assert.IsType<ViewResult>(await unknown.Login("nobody-" + email, "secret", null));
            Assert.Null(Site.SignedIn(unknown));
        }

        [Fact]
        public async Task RegisterRefusesATakenNameAndAnEmptyPassword()
        {
            var email = Site.Register();
            var taken = Site.Controller<AccountController>(null);
            Assert.IsType<ViewResult>(await taken.Register(email, "other"));
            Assert.Null(Site.SignedIn(taken));
            var name = "new-" + email;
            // The empty password must be refused before anything is saved, so afterwards no user
            // of that name exists.
            Assert.IsType<ViewResult>(await Site.Controller<AccountController>(null).Register(name, ""));
            Assert.Null(new ApplicationDbContext().Users.FirstOrDefault(u => u.UserName == name));
        }
    }
}
