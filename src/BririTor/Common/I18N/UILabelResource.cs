/*
 * Looks up the user interface's text by key from one embedded resource set.
 */
using System.Resources;

namespace BririTor.Common.I18N
{
    /// <summary>
    /// The user interface's strings, from UILabels.resx.
    /// </summary>
    public static class UILabelResource
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("BririTor.Common.I18N.UILabels", typeof(UILabelResource).Assembly);

        public static string GetValue(string key)
        {
            // The lookup follows the current UI culture, and a missing key gives null.
            return resourceManager.GetString(key);
        }
    }
}
