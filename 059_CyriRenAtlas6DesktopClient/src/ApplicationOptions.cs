using System;
using System.IO;

namespace CyriRen.Atlas6.DesktopClient
{
	/// <summary>
	/// Performs pre-processing on the programs input arguments.
	/// </summary>
	public class ApplicationOptions
	{
		public string OpenProject { get; set; }
		public uint? ShowPage { get; set; }

		public ApplicationOptions(string[] args)
		{
			if (args.Length != 0)
			{
				for (var i = 0; i < args.Length; i++)
				{
					var arg = args[i];
					switch (arg)
					{
						case "/p":
							uint page;
							if (i + 1 >= args.Length || !uint.TryParse(args[++i], out page))
								throw new ArgumentException("Page index expected for '/p'");

							// Converts the 1-based page given by the user to a 0-based index, e.g.
							// "/p 3" gives 2; "0" underflows the unsigned value to uint.MaxValue.
							ShowPage = page - 1;
							break;

						default:
							// Any argument naming an existing file becomes the project; a later
							// one replaces an earlier one.
							if (File.Exists(args[i]))
							{
								OpenProject = args[i];
								break;
							}
							// bad parameter
							Console.WriteLine("Unrecognised option: '{0}'", args[i]);
							break;
					}
				}
			}
		}
	}
}
