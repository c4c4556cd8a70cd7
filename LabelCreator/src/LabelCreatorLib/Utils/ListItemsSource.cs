/*
 * Keeps one static registry of named item sources, matched by name ignoring case, so callers can
 * fetch a list by name; sources are delegate wrappers or any IListItemsSource.
 */
using System;
using System.Collections.Generic;
using LabelCreator.Utils;

namespace LabelCreatorLib.Utils
{
    public class ListItemsSourceFunction : IListItemsSource
    {
        public string ListItemsSourceName { get; private set; }

        public ListItemsSourceFunction(string name, Func<object> getItemsFunction)
        {
            this.ListItemsSourceName = name ?? throw new ArgumentNullException(nameof(name));
            this.getItems = getItemsFunction ?? throw new ArgumentNullException(nameof(getItemsFunction));
        }

        /// <summary>
        /// The delegate runs on every call, so the items are never cached.
        /// </summary>
        public object GetItems() => getItems.Invoke();

        private readonly Func<object> getItems;
    }

    public static class ListItemsSources
    {
        public static object GetList(string name)
        {
            // Yields null when no source is registered under the name.
            return GetSource(name)?.GetItems();
        }

        private static IListItemsSource GetSource(string name)
        {
            return sources.GetValueOrDefault(name);
        }

        public static void AddSource(IListItemsSource source)
        {
            // Assigning by indexer overwrites any earlier source with the same name, so adding
            // "Colors" replaces "colors".
            sources[source.ListItemsSourceName] = source;
        }

        public static void AddSource(string name, Func<object> getItemsFunction)
        {
            sources[name] = new ListItemsSourceFunction(name, getItemsFunction);
        }

        public static void RemoveSource(string name)
        {
            sources.Remove(name);
        }

        private static readonly IDictionary<string, IListItemsSource> sources
            = new Dictionary<string, IListItemsSource>(StringComparer.InvariantCultureIgnoreCase);
    }
}
