/*
 * Applies command-line arguments of the form name or name=value to the licensing configuration
 * before any window opens. The constructor loads config.xml once, runs the arguments in order, and
 * saves the document once at the end if any step changed it. newconfig clears the server list,
 * server= adds one server, setupini= imports servers, settings and pool keys from an ini file,
 * writesetupini exports them, and port= rewrites the port in both .exe.config files. Arguments
 * matching none of these are ignored, and the Shutdown flag tells the caller the job is done and
 * no UI should start.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas40.AtlasCommon;
using System.Xml.Linq;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerLicensingApp
{
	public class CommandLineProcess : AtlasCommon.CommandLineProcess
	{
		const string CommandNewConfig = "newconfig";
		const string SettingServer = "server";
		const string SettingPort = "port";

		bool _shutdown;

		public CommandLineProcess(string[] args) : base()
		{
			// With no arguments nothing is loaded and Shutdown stays false, so the normal UI
			// starts.
			if (!args.Length.Equals(0))
			{
                XDocument configFile = ServerLicensingAppIO.LoadConfig();
				bool updateConfigFile = false;
				foreach (string commandLine in args)
				{
					AtlasEventLog.Write(String.Format("ServerServiceLicensingApp.CommandLineProcess '{0}'", commandLine));
					// An argument with more than one '=' splits into three or more parts and falls
					// through both cases unhandled, e.g. "server=a=b".
					string[] cmd = commandLine.Split('=');
					switch (cmd.Length)
					{
						case 1:
							switch (cmd[0].ToLower())
							{
								case CommandNewConfig:
									// Arguments run in order, so "server=hostA:8000 newconfig"
									// removes hostA again, while "newconfig server=hostA:8000"
									// leaves only hostA.
									ServerListClear(configFile);
									updateConfigFile = true;
									break;
								case "writesetupini":
									SetupIniWrite(configFile);
									_shutdown = true;
									break;
							}
							break;
						case 2:
							switch (cmd[0].ToLower())
							{
								case "writesetupini":
									SetupIniWrite(configFile, cmd[1]);
									_shutdown = true;
									break;
								case SettingServer:
									// ServersAdd is called before the ||, so a true flag from an
									// earlier argument never skips it.
									updateConfigFile = ServersAdd(cmd[1], configFile) || updateConfigFile;
									break;
								case SettingPort:
									// The port goes straight to the two .exe.config files, not
									// into config.xml.
									ServerLicensingAppIO.PortSet(cmd[1]);
									_shutdown = true;
									break;
								case "setupini":
									updateConfigFile = SetupIniRead(cmd[1], configFile) || updateConfigFile;
									_shutdown = true;
									break;
							}
							break;
					}
				}
				// Any saved change also ends the run, so a lone "newconfig" clears the list and
				// exits without opening the window.
				if (updateConfigFile)
				{
					ServerLicensingAppIO.SaveConfig(configFile);
					_shutdown = true;
				}

			}
		}

		bool ServersAdd(string serverDetails, XDocument configFile)
		{
			bool updateConfigFile = false;
			// Needs at least host:port; "hostA" alone gives one part and is ignored, while
			// "hostA:8000:true" gives three.
			string[] serverDetailsARR = serverDetails.Split(':');
			if (serverDetailsARR.Length>1)
			{
				updateConfigFile = ServersAdd(configFile, serverDetailsARR);
			}
			return updateConfigFile;
		}

        bool SetupIniRead(string filename, XDocument configFile)
        {
            bool updateConfigFile = false;
			if (File.Exists(filename))
			{
				AtlasSetupIni fileSetup = new AtlasSetupIni();
				fileSetup.Filename = filename;
				// Server entries are read as the KeyServer name followed by 0, 1, 2 and so on,
				// stopping at the first empty value, so a gap in the numbering hides every later
				// entry.
				int serverNumber = 0;
				string serverDetails = fileSetup.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServer + serverNumber.ToString());
				while(!serverDetails.Length.Equals(0))
				{
					updateConfigFile = ServersAdd(serverDetails, configFile) || updateConfigFile;
					serverDetails = fileSetup.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServer + (++serverNumber).ToString());
				}
				updateConfigFile = Ini2ConfigSettings(fileSetup, configFile) || updateConfigFile;
                XDocument licensePoolX = ServerLicensingAppIO.LoadLicensePool();
                int licenseNumber = 0;
                bool updateLicensePool = false;
                string licensePoolDetails = fileSetup.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyLicensePool + licenseNumber.ToString());
                while (!licensePoolDetails.Length.Equals(0))
                {
                    // A key is added only when no License element has that exact Key text;
                    // SingleOrDefault throws if the pool already holds the same key twice.
                    if (licensePoolX.Element("LicensePool").Elements("License").Where(el => el.Attribute("Key").Value == licensePoolDetails).SingleOrDefault() == null)
                    {
                        licensePoolX.Root.Add(new XElement("License", new XAttribute("Key", licensePoolDetails)));
                        updateLicensePool = true;
                    }
                    licensePoolDetails = fileSetup.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyLicensePool + (++licenseNumber).ToString());
                }
                // The pool file is saved here on its own; its changes do not set the returned
                // flag, which covers config.xml only.
                if (updateLicensePool)
                {
                    ServerLicensingAppIO.SaveLicensePool(licensePoolX);
                }
			}
			else
			{
				AtlasEventLog.Write(String.Format("ServerServiceLicensingApp.CommandLineProcess: File not found '{0}'", filename));
			}
            return updateConfigFile;
        }

		/// <summary>
		/// Returns the named child, creating an empty one first if it is missing, so the result is
		/// never null.
		/// </summary>
		XElement ElementGet(XElement xElement, string elementName)
		{
			XElement element = xElement.Element(elementName);
			if (element == null)
			{
				xElement.Add(new XElement(elementName));
				element = xElement.Element(elementName);
			}
			return element;
		}

		/// <summary>
		/// Sets the attribute, adding it when absent and overwriting it otherwise.
		/// </summary>
		void AttributeSet(XElement xElement, string attributeName, string value)
		{
			XAttribute designer = xElement.Attribute(attributeName);
			if (designer == null)
			{
				xElement.Add(new XAttribute(attributeName, value));
			}
			else
			{
				designer.Value = value;
			}
		}

		private bool Ini2ConfigSettings(AtlasSetupIni iniFile, XDocument configFile)
		{
			bool updateConfigFile = false;
			XElement atlasConfig = configFile.Root;
			// Each setting is copied separately; the result is true if any one of the four had a
			// value.
			updateConfigFile = Ini2Config(iniFile, atlasConfig, AtlasSetupIni.KeyDesignerConcurrentLicense) || updateConfigFile;
			updateConfigFile = Ini2Config(iniFile, atlasConfig, AtlasSetupIni.KeyRuntimeConcurrentLicense) || updateConfigFile;
			updateConfigFile = Ini2Config(iniFile, atlasConfig, AtlasSetupIni.KeyClientSideAuthentication) || updateConfigFile;
			updateConfigFile = Ini2Config(iniFile, atlasConfig, AtlasSetupIni.KeyDisableSecurity) || updateConfigFile;
			return updateConfigFile;
		}

		private bool Ini2Config(AtlasSetupIni iniFile, XElement atlasConfig, string setting)
		{
			bool updateConfigFile = false;
			string designer = iniFile.IniReadValue(AtlasSetupIni.SectionServerLicensing, setting);
			// An empty ini value leaves the existing element untouched, so the ini cannot clear a
			// setting.
			if (!designer.Length.Equals(0))
			{
				AttributeSet(ElementGet(atlasConfig, setting), "Key", designer);
				updateConfigFile = true;
			}
			return updateConfigFile;
		}

		void SetupIniWrite(XDocument configFile, string iniFilename = null)
		{
			// Writes nothing when config.xml has no AtlasConfiguration root; without a file name
			// the AtlasSetupIni keeps its own Filename.
			XElement atlasConfig = configFile.Element("AtlasConfiguration");
			if (atlasConfig != null)
			{
				AtlasSetupIni setupIni = new AtlasSetupIni();
				if (!String.IsNullOrEmpty(iniFilename))
				{
					setupIni.Filename = iniFilename;
				}
				int serverNumber = 0;
				int licenseNumber = 0;
				setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServerLicensingPort, ServerLicensingAppIO.PortGet());
                ServerServiceController con;
                try
                {
                    // Any failure to create the controller is taken as a stopped service and
                    // written as "false".
                    con = new ServerServiceController(ServiceUtils.LicensingServiceName());
                }
                catch (Exception)
                {
                    con = null;
                }
                setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServiceIsRunning, con != null ? con.IsRunning().ToString() : "false");
				setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyDesignerConcurrentLicense, ElementAttribute(atlasConfig, "DesignerConcurrentLicense", "Key"));
				setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyRuntimeConcurrentLicense, ElementAttribute(atlasConfig, "RuntimeConcurrentLicense", "Key"));
				setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyClientSideAuthentication, ElementAttribute(atlasConfig, "ClientSideAuthentication", "Key"));
				setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyDisableSecurity, ElementAttribute(atlasConfig, "DisableSecurity", "Key"));
				// Each server is written as name:port:webService, the same shape ServersAdd parses
				// back, e.g. "HOSTA:8000:false" under the first server key.
				foreach (XElement atlasServer in ElementGet(atlasConfig, "AtlasServers").Elements("Server"))
				{
					setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServer + serverNumber++, Attribute(atlasServer, "name") + ':' + Attribute(atlasServer, SettingPort) + ':' + Attribute(atlasServer, "webService"));
				}
				// Blanks entries left from a longer earlier export: with one server now and three
				// before, entries 1 and 2 are set empty, so a reader looping until an empty value
				// stops after entry 0.
				while (!setupIni.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServer + serverNumber).Length.Equals(0))
				{
					setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyServer + serverNumber++, String.Empty);
				}
                XDocument licensePoolX = ServerLicensingAppIO.LoadLicensePool();
                foreach (XElement license in licensePoolX.Elements("LicensePool").Elements("License"))
                {
                    setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyLicensePool + licenseNumber++, Attribute(license, "Key"));
                }
                // Same clean-up for license pool keys left over from an earlier, longer export.
                while (!setupIni.IniReadValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyLicensePool + licenseNumber).Length.Equals(0))
                {
                    setupIni.IniWriteValue(AtlasSetupIni.SectionServerLicensing, AtlasSetupIni.KeyLicensePool + licenseNumber++, String.Empty);
                }
			}
		}

		/// <summary>
		/// Returns an empty string when the element or attribute is missing, so the export writes
		/// blank values instead of failing.
		/// </summary>
		string ElementAttribute(XElement atlasConfig, string elementName, string attributeName)
		{
			string attribute = String.Empty;
			XElement element = atlasConfig.Element(elementName);
			if (element != null)
			{
				attribute = Attribute(element, attributeName);
			}
			return attribute;
		}

		private static string Attribute(XElement element, string attributeName)
		{
			string value = String.Empty;
			XAttribute attrib = element.Attribute(attributeName);
			if (attrib != null)
			{
				value = attrib.Value;
			}
			return value;
		}

		bool ServersAdd(XDocument configFile, string[] newServer)
		{
			bool updateConfigFile = false;
			// Builds the AtlasConfiguration and AtlasServers elements if they are missing so the
			// duplicate check below has something to search.
			if (configFile.Element("AtlasConfiguration") == null)
			{
				configFile.Add(new XElement("AtlasConfiguration"));
			}
			if (configFile.Element("AtlasConfiguration").Element("AtlasServers") == null)
			{
				configFile.Element("AtlasConfiguration").Add(new XElement("AtlasServers"));
			}
			// host:port without the web service part is a net.tcp server.
			string webService = newServer.Length > 2 ? newServer[2] : false.ToString();
			// A server counts as present when its name (after localhost mapping, ignoring case),
			// port text and webService value all match; a missing third part defaults to "False".
			if (configFile.Element("AtlasConfiguration").Element("AtlasServers").Elements("Server").Where(el => NoLocalNames(el.Attribute("name").Value).ToLower().Equals(NoLocalNames(newServer[0]).ToLower()) && el.Attribute("port").Value.Equals(newServer[1]) && el.Attribute("webService").Value.ToLower().Equals(webService.ToLower())).SingleOrDefault() == null)
			{
				// webService is stored as "true" only when the input reads true in any case:
				// "TRUE" gives "true" and "yes" gives "false".
				ElementGet(configFile.Root, "AtlasServers").Add(new XElement("Server",
					new XAttribute("name", NoLocalNames(newServer[0])),
					new XAttribute("port", newServer[1]),
					new XAttribute("webService", webService.ToLower().Equals("true").ToString().ToLower())));
				updateConfigFile = true;
			}
			return updateConfigFile;
		}

		string NoLocalNames(string machinename)
		{
			return machinename.ToLower().Equals("localhost") || machinename.Equals("127.0.0.1") ? Environment.MachineName : machinename;
		}

		void ServerListClear(XDocument configFile)
		{
			// ToList takes a snapshot so removing each Server does not disturb the query being
			// enumerated.
			foreach (XElement server in configFile.Elements("AtlasConfiguration").Elements("AtlasServers").Elements("Server").ToList())
			{
				server.Remove();
			}
		}

		/// <summary>
		/// True after writesetupini, port, setupini or any saved change; the caller then skips the
		/// single-instance UI.
		/// </summary>
		public bool Shutdown
		{
			get { return _shutdown; }
		}
	}
}
