// Stand-in for RalveZo.Licensing.DotNet, the maker's licence client (customer-portal login, seats,
// heartbeat). There is no licence server here: this stand-in always refuses. It is never logged in and
// every login fails; nothing can pass the licence check through it.
using RalveZo.Licensing.DotNet.Models;

namespace RalveZo.Licensing.DotNet
{
    public enum LicenseStatus { Unknown, Active, Trialing, Expired, NoAvailableSeats, CheckedIn, CheckedOut }

    public class License
    {
        public LicenseStatus Status { get; internal set; } = LicenseStatus.Unknown;
    }

    public class Result
    {
        public bool Success { get; protected set; }
        public string Error { get; protected set; }

        public static Result CreateFailedResult(string error) => new Result { Success = false, Error = error };
    }

    public class Result<T> : Result
    {
        public T Value { get; private set; }

        public static new Result<T> CreateFailedResult(string error) => new Result<T> { Success = false, Error = error };
    }

    public class LicenseStateManager
    {
        public LicenseStateManager(string productName, IntPtr ownerWindowHandle)
        {
            ProductName = productName;
            OwnerWindowHandle = ownerWindowHandle;
        }

        public string ProductName { get; }
        public IntPtr OwnerWindowHandle { get; set; }
        public bool IsLoggedIn => false;
        public License License => null;
        public bool IsStatusAllowedForLogin => false;

        public Result LogInWithCustomerPortal()
            => Result.CreateFailedResult("The licence server refused the login: no licence service can be reached from this machine.");

        public Result LogOutWithCustomerPortal() => Result.CreateFailedResult("Not logged in.");

        public void StartHeartbeatAndRefreshServices() => throw new InvalidOperationException("Not logged in: no heartbeat can start.");

        public void ClearCurrentUserAndLicenseData() { }
    }
}

namespace RalveZo.Licensing.DotNet.Models
{
    public enum AuthAction { Login, Logout, ApplicationRestartRequired }
}

namespace RalveZo.Licensing.DotNet.UI
{
    using RalveZo.Licensing.DotNet.Models;

    /// <summary>The customer-portal window (WPF): it can't log anyone in here, so its result is always a failure.</summary>
    public class CustomerPortalWindow : System.Windows.Window
    {
        public CustomerPortalWindow(LicenseStateManager manager, AuthAction action) => Title = "Customer Portal - " + action;

        public Result<AuthAction> AuthActionResult => Result<AuthAction>.CreateFailedResult("The licence server can't be reached.");
    }
}
