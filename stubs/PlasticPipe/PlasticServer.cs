// Stand-in for the maker's PlasticPipe library: a server name taken apart. A cloud server is
// named "organization@alias".
namespace PlasticPipe
{
    public class PlasticServer
    {
        public static readonly PlasticServer Invalid = new PlasticServer(null, null);

        public readonly string Organization;

        public PlasticServer(string server, string organization)
        {
            Organization = organization;
        }
    }
}
