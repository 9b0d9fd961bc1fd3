// Stand-in for SharePoint's stsadm.exe, which is not on these machines: finds an extension command
// in the commands files (Config/stsadmcommands.*.xml beside this program) and runs it. The site's
// folder that the command works on is named by the SHAREPOINT_SITE_FOLDER setting.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StsAdmin;

namespace StsAdm
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string operation = null;
            string help = null;
            StringDictionary keyValues = new StringDictionary();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-');
                string value = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
                if (name == "o")
                {
                    operation = value;
                }
                else if (name == "help")
                {
                    help = value;
                }
                else
                {
                    keyValues[name] = value;
                }
            }

            // Only extension commands from the commands files are known; stsadm's built-in
            // operations give the usage text here.
            ISPStsadmCommand command = FindCommand(operation ?? help);
            if (command == null)
            {
                Console.WriteLine("Usage: stsadm -o <command> [-<name> <value>]... | stsadm -help <command>");
                return 1;
            }
            if (operation == null)
            {
                Console.WriteLine(command.GetHelpMessage(help));
                return 0;
            }
            string output;
            int result = command.Run(operation, keyValues, out output);
            Console.WriteLine(output);
            return result;
        }

        private static ISPStsadmCommand FindCommand(string name)
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            XElement command = Directory.GetFiles(config, "stsadmcommands.*.xml")
                .SelectMany(file => XElement.Load(file).Elements("command"))
                .FirstOrDefault(element => string.Equals((string)element.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            return command == null ? null : (ISPStsadmCommand)Activator.CreateInstance(Type.GetType((string)command.Attribute("class"), true));
        }
    }
}
