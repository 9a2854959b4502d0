// Stand-in for the platform's CVCICliWrapper.ManagedCvFwClient, the client of the firewall tunnel
// service, which doesn't run here: its tunnel's local end is the same port on this machine.
namespace CVCICliWrapper
{
    public class ManagedCvFwClient
    {
        public ManagedCvFwClient(string focus)
        {
        }

        public void ManagedSetupTPPM(string clientName, uint port, string proxy, ref string errMsg, ref uint localPort)
        {
            localPort = port;
        }
    }
}
