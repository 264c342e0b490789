// Stand-in for the host program's users, logon and permissions (Sage.PL.Users.*), with plain
// classes that the example start registers in their place.
using System;
using System.Collections.Generic;

namespace Sage.PL.Users.Interfaces.DTO
{
    public class UserDTO
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
    }

    public class OperationId
    {
        public OperationId(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

namespace Sage.PL.Users.Interfaces
{
    using Sage.PL.Users.Interfaces.DTO;

    public interface IPermissionsManager
    {
        bool SafeVerifyAccess(OperationId operationId);
    }

    /// <summary>Grants the operations whose ids the caller puts in Allowed.</summary>
    public class PermissionsManager : IPermissionsManager
    {
        public HashSet<int> Allowed { get; } = new HashSet<int>();

        public bool SafeVerifyAccess(OperationId operationId) => Allowed.Contains(operationId.Id);
    }
}

namespace Sage.PL.Users.Interfaces.Services
{
    using Sage.PL.Users.Interfaces.DTO;

    public interface ILoginService
    {
        UserDTO CurrentUser { get; }
        event EventHandler UserLoggedOn;
        event EventHandler UserLoggedOff;
    }

    /// <summary>Raises UserLoggedOn when a user logs on through it; no one logs off through it.</summary>
    public class LoginService : ILoginService
    {
        public UserDTO CurrentUser { get; private set; }
        public event EventHandler UserLoggedOn;
        public event EventHandler UserLoggedOff { add { } remove { } }

        public void LogOn(UserDTO user)
        {
            CurrentUser = user;
            UserLoggedOn?.Invoke(this, EventArgs.Empty);
        }
    }
}
