// Stand-in for SharePoint, which is not on these machines: the interface of stsadm's extension commands.
using System.Collections.Specialized;

namespace Microsoft.SharePoint.StsAdmin
{
    public interface ISPStsadmCommand
    {
        string GetHelpMessage(string command);

        int Run(string command, StringDictionary keyValues, out string output);
    }
}
