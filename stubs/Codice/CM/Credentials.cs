// Stand-in for the maker's Codice.CM.Common sign-in types: the ways a server authenticates its
// users, a user's credentials, the repository types and the serialized arrays of object requests.
namespace Codice.CM.Common
{
    /// <summary>
    /// How a server authenticates: by the OS user's name only, by user and password, by a
    /// browser sign-in (single sign-on), by email and password (cloud), by a token exchanged
    /// after a browser sign-in, by a Unity ID (UTP, CLOUD), or by the web app's token. The
    /// store's servers.txt names the first three.
    /// </summary>
    public enum SEIDWorkingMode
    {
        NameWorkingMode,
        UPWorkingMode,
        SSOWorkingMode,
        EMAIL,
        EXCHANGE_TOKEN,
        UTP,
        CLOUD,
        CloudWebAppAuthenticationMode,
        SEIDWorkingModeDefaultOnPremMode = UPWorkingMode
    }

    public class Credentials
    {
        public readonly SEID User;
        public readonly SEIDWorkingMode Mode;

        public Credentials(SEID user, SEIDWorkingMode mode)
        {
            User = user;
            Mode = mode;
        }
    }

    public enum RepositoryType { BranchPerTask }
}

namespace Codice.CM.Common.Serialization
{
    public class LongArray
    {
        public readonly long[] Values;

        public LongArray(long[] values)
        {
            Values = values;
        }
    }

    public class ULongArray
    {
        public readonly ulong[] Values;

        public ULongArray(ulong[] values)
        {
            Values = values;
        }
    }

    public enum EnumDataType { }
}
