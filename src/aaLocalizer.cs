using System;
using System.Resources;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Reads the localized strings of one resource of this assembly.
    /// </summary>
    public class aaLocalizer
    {
        private readonly ResourceManager m_resourceManager;

        private aaLocalizer(ResourceManager resourceManager)
        {
            m_resourceManager = resourceManager;
        }

        /// <summary>
        /// Gets the localizer for the resource of that base name.
        /// </summary>
        public static aaLocalizer GetLocalizer(string baseName)
        {
            return new aaLocalizer(new ResourceManager(baseName, typeof(aaLocalizer).Assembly));
        }

        /// <summary>
        /// Gets the string of that key in the current UI culture.
        /// </summary>
        public string GetString(string key)
        {
            return m_resourceManager.GetString(key);
        }
    }
}
