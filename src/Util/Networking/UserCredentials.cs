// The local user's identity sent when joining: an id new each run and the OS user name.
using System;

namespace ZenleVia.Util.Networking
{
    public static class UserCredentials
    {
        public static NetworkGuid UserID { get; } = Guid.NewGuid();

        public static string Username => Environment.UserName;
    }
}
