/*
 * Stores per-user clipper settings in one XML file under a Settings root. GetSettingsItem and
 * SaveSettingsItem each load the whole file, find the User element by exact name, and let the
 * validator fix the settings. Saving replaces that user's element and rewrites the file, creating
 * its folder when needed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ObvoTor.BL.Models;

namespace ObvoTor.BL
{
    /// <summary>
    /// Keeps the settings of every user in one XML file, one User element per user name. Settings
    /// pass TagOLSettingsValidator both when read and when saved.
    /// </summary>
    public class SettingsHelper
    {
        private readonly string _settingsPath;
        private readonly IOlSettingsValidator _validator = new TagOLSettingsValidator();

        public SettingsHelper(string settingsPath)
        {
            _settingsPath = settingsPath;
        }

        /// <summary>
        /// A user with no saved entry gets the defaults under its own name.
        /// </summary>
        public OLClipperSettings GetSettingsItem(string userName)
        {
            XElement user = FindUser(Load(), userName);
            // Missing attributes fall back to an empty notebook, useLastNotebook true and
            // addExplicitTags false. A boolean attribute that is present must hold valid XML
            // boolean text, or the cast throws.
            var settings = user == null
                ? new OLClipperSettings { UserName = userName }
                : new OLClipperSettings(userName,
                                        (string)user.Attribute("notebook") ?? "",
                                        (bool?)user.Attribute("useLastNotebook") ?? true,
                                        (bool?)user.Attribute("addExplicitTags") ?? false,
                                        user.Elements("Tag").Select(t => t.Value).ToList());
            _validator.Fix(settings);
            return settings;
        }

        public void SaveSettingsItem(OLClipperSettings settings)
        {
            _validator.Fix(settings);

            XDocument document = Load();
            // The old element is removed and a new one appended, so a saved user moves to the end
            // of the file and is never listed twice.
            XElement old = FindUser(document, settings.UserName);
            if (old != null)
                old.Remove();

            document.Root.Add(new XElement("User",
                                           new XAttribute("name", settings.UserName),
                                           new XAttribute("notebook", settings.NotebookName ?? ""),
                                           new XAttribute("useLastNotebook", settings.UseLastNotebook),
                                           new XAttribute("addExplicitTags", settings.AddExplicitTags),
                                           (settings.ExplicitTags ?? Enumerable.Empty<string>()).Select(t => new XElement("Tag", t))));

            Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath));
            document.Save(_settingsPath);
        }

        private XDocument Load()
        {
            // A missing file reads as an empty Settings root, so the first save creates the file.
            return File.Exists(_settingsPath) ? XDocument.Load(_settingsPath) : new XDocument(new XElement("Settings"));
        }

        private static XElement FindUser(XDocument document, string userName)
        {
            // Names match ordinally, so "User" and "user" are separate entries; the first match
            // wins.
            return document.Root.Elements("User")
                           .FirstOrDefault(u => string.Equals((string)u.Attribute("name"), userName, StringComparison.Ordinal));
        }
    }
}
