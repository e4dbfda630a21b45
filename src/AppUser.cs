using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace PMS.NetCore
{
    /// <summary>The ASP.NET Core Identity user behind UserController's UserManager and SignInManager.</summary>
    public class AppUser : IdentityUser
    {
    }

    /// <summary>Identity's store, on the same SQLite file as the rest of the data.</summary>
    public class AppDbContext : IdentityDbContext<AppUser>
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }
    }
}
