/*
 * Offers Windows Settings pages as a two-level profile action tree, category then page, built from
 * an embedded CSV list. OnLoad parses the list into a case-insensitive cache keyed by page URI.
 * GetProfileActionData groups the cached entries by category, GetCommandDisplayName looks up names
 * by URI, and RunCommand starts the URI as a process. OnLoad must fill the cache before the tree
 * or any names are requested.
 */
namespace Zalbevan.DefaultWinPlugin
{
    using System;
    using System.IO;
    using System.Linq;

    public class WindowsSettingsApplicationDynamicCommand : PluginDynamicCommand
    {
        /// <summary>
        /// Holds one CSV row together with the category heading it appeared under; its URI also
        /// serves as the action parameter.
        /// </summary>
        private class SettingsEntry
        {
            private readonly String _actionParameter;
            private readonly String _applicationName;
            private readonly String _categoryName;

            public String CategoryName => this._categoryName;

            public String ApplicationName => this._applicationName;

            public String ApplicationUri => this._actionParameter;

            public SettingsEntry(String categoryName, String uri, String appName)
            {
                this._categoryName = categoryName;
                this._actionParameter = uri;
                this._applicationName = appName;
            }
        }

        private readonly DictionaryNoCase<SettingsEntry> _cache = new DictionaryNoCase<SettingsEntry>();

        public WindowsSettingsApplicationDynamicCommand()
            : base(DeviceType.All)
        {
            this.DisplayName = "Settings";
            this.GroupName = "";
            this.Description = "";

            // Registers a tree-style profile action whose items come from GetProfileActionData.
            this.MakeProfileAction("tree");
        }

        protected override Boolean OnLoad()
        {
            // Clearing first makes a repeated load rebuild the cache instead of keeping stale
            // entries.
            this._cache.Clear();

            var fileName = EmbeddedResources.FindFile("ms_settings_apps.csv");
            // A missing resource file makes loading throw.
            Tracer.ThrowIfNull(fileName);

            using (var sr = new StringReader(EmbeddedResources.ReadTextFile(fileName)))
            {
                var currCategoryName = "";

                while (true)
                {
                    // Lines are trimmed, so indented or whitespace-only lines are handled; null
                    // appears only at the end of the text.
                    var line = sr.ReadLine()?.Trim();
                    if (line == null)
                    {
                        break;
                    }

                    if (string.IsNullOrEmpty(line))
                        continue;

                    // A heading such as "# System" sets the category to "System" for the rows
                    // below it, until the next heading; rows before any heading get an empty
                    // category.
                    if (line.StartsWith("#"))
                    {
                        currCategoryName = line.Substring(1).Trim();
                        continue;
                    }

                    var fields = line.SplitCsv(',');

                    // Each row must have exactly two fields, the URI then the display name, or
                    // loading throws.
                    Tracer.ThrowIf(fields.Length != 2);

                    // Duplicate URIs, compared ignoring case, overwrite earlier ones, so the last
                    // row wins along with its category.
                    this._cache[fields[0]] = new SettingsEntry(currCategoryName, fields[0], fields[1]);
                }
            }

            return true;
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize)
        {
            if (!this._cache.TryGetValueSafe(actionParameter, out var item))
            {
                // An unknown parameter returns null instead of a name.
                return null;
            }

            return item.ApplicationName;
        }

        /// <summary>
        /// The URI is handed straight to StartProcess without being checked against the cache.
        /// </summary>
        protected override void RunCommand(String actionParameter) => Helpers.StartProcess(actionParameter);

        protected override PluginProfileActionData GetProfileActionData()
        {
            var tree = new PluginProfileActionTree("Windows Settings profile", null);

            tree.AddLevel("Category", null);
            tree.AddLevel("Application", null);

            // Categories are made distinct ignoring case, and the first spelling seen becomes the
            // node label.
            foreach (var categoryName in this._cache.Values.Select(itm => itm.CategoryName).Distinct(StringExtensions.StringComparerNoCase))
            {
                var node = tree.Root.AddNode(categoryName, null);

                // Rescans the whole cache for each category, so entries whose category differs
                // only in case share one node.
                foreach (var item in this._cache.Values.Where(itm => itm.CategoryName.EqualsNoCase(categoryName)))
                {
                    node.AddItem(item.ApplicationUri, item.ApplicationName, null);
                }
            }

            return tree;
        }
    }
}
