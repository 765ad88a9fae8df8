/*
 * Lists the design styles found in two design folders as id and display name pairs, reading
 * display names and a disabled flag from info.xml files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tallerel.IO;
using RoomMate.Web.Helpers;

namespace RoomMate.Web.Domain
{
	public class DesignStyleDescriptor
	{
		public string StyleId { get; private set; }
		public string FriendlyName { get; private set; }

		public DesignStyleDescriptor(string styleId, string friendlyName)
		{
			StyleId = styleId;
			FriendlyName = friendlyName;
		}

		/// <summary>
		/// Styles from the primary folder win: a secondary style is added only when its id is not
		/// already present.
		/// </summary>
		public static IEnumerable<DesignStyleDescriptor> GetAvailableStyles(DirectoryPath designFolderPath, DirectoryPath designFolderSecondaryPath)
		{
			var availableStyles = GetStylesIntern(designFolderPath);
			var availableSecondaryStyles = GetStylesIntern(designFolderSecondaryPath);
			
			foreach (var kv in availableSecondaryStyles)
			{
				if (availableStyles.ContainsKey(kv.Key) == false)
					availableStyles.Add(kv.Key, kv.Value);
			}

            return availableStyles.Values;
		}

		private static List<string> GetExcludedFolders() => new List<string> { "shared" };

		/// <summary>
		/// Scans two levels, each design folder and its subfolders, and skips any folder named
		/// shared in any letter case. A Base subfolder registers the design under its own folder
		/// name. Any other subfolder that has an info.xml registers a subdesign under the joined
		/// id; for example, Blue with Base and Dark gives Blue and the joined Blue and Dark id. A
		/// folder that does not exist yields an empty dictionary.
		/// </summary>
		private static Dictionary<string, DesignStyleDescriptor> GetStylesIntern(DirectoryPath designFolderPath)
		{
			var validDesignFolders = new Dictionary<string, DesignStyleDescriptor>();
			var excludedDirs = GetExcludedFolders();
			if (designFolderPath.Exists == false)
				return validDesignFolders;

            foreach (var dir in designFolderPath.GetDirectories())
			{
				if (excludedDirs.Any(x => x.Equals(dir.Name, StringComparison.InvariantCultureIgnoreCase)))
					continue;

				foreach (var subDir in dir.GetDirectories())
				{
					if (excludedDirs.Any(x => x.Equals(subDir.Name, StringComparison.InvariantCultureIgnoreCase)))
						continue;

					// The check is on the parent design, so a disabled design hides its base and
					// all its subdesigns.
					if (IsEnabled(dir) == false)
						continue;

					if (subDir.Name.Equals("base", StringComparison.InvariantCultureIgnoreCase))
					{
						if (!validDesignFolders.ContainsKey(dir.Name))
							validDesignFolders.Add(dir.Name, new DesignStyleDescriptor(dir.Name, FindDescriptionName(dir) ?? dir.Name));
						continue;
					}

					var designSubdesignWithSeparator = DesignSubdesignParser.Join(dir.Name, subDir.Name);
					if (!validDesignFolders.ContainsKey(designSubdesignWithSeparator) && IsADesign(subDir))
						validDesignFolders.Add(
							designSubdesignWithSeparator,
							new DesignStyleDescriptor(designSubdesignWithSeparator, FindDescriptionName(subDir) ?? subDir.Name));
				}
			}
			return validDesignFolders;
		}

		private static bool IsADesign(DirectoryPath subDir) => subDir.GetFile("info.xml").Exists;

		private static string FindDescriptionName(DirectoryPath path)
		{
			// Prefers info.xml in a subfolder named exactly Base, with matching letter case, and
			// otherwise uses the folder's own file. Returns null when the file or its Name element
			// is missing, so callers fall back to the folder name.
			var infoPath = (path.GetDirectories().FirstOrDefault(d => d.Name == "Base") ?? path).GetFile("info.xml");
			if (infoPath.Exists == false)
				return null;

			using (var stream = infoPath.OpenRead())
			{
				var info = XDocument.Load(stream);
				var element = info.Root?.Element(XName.Get("Name"));
				return element?.Value;
			}
		}

		private static bool IsEnabled(DirectoryPath path)
		{
			var infoPath = (path
				.GetDirectories()
				.FirstOrDefault(d => d.Name == "Base") ?? path)
				.GetFile("info.xml");

			// A design with no info.xml or no Disabled element counts as enabled; otherwise only
			// the value false, in any letter case, keeps it enabled.
			if (infoPath.Exists == false)
				return true;

			using (var stream = infoPath.OpenRead())
			{
				var info = XDocument.Load(stream);
				var element = info.Root.Element(XName.Get("Disabled"));
				if (element == null)
					return true;
				return element.Value.ToLower() == "false";
			}
		}
	}
}
