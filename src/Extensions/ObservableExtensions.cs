using System.Collections.ObjectModel;
using System.Text.Json;

namespace JoinWebUI.Extensions
{
    /// <summary>
    /// Helpers for ObservableCollection. The copies are deep (JSON round-trip of each item), so an
    /// Undo snapshot stays as it was while the live lists are edited.
    /// </summary>
    public static class ObservableExtensions
    {
        public static ObservableCollection<T> ObservableCopyTo<T>(this IEnumerable<T> source) =>
            new(source.Select(item => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(item))!));

        public static ObservableCollection<T> ObservableSaveSnapshot<T>(this ObservableCollection<T> source) => source.ObservableCopyTo();

        /// <summary>Index of the first item matching predicate, -1 if none.</summary>
        public static int ObservableFindIndex<T>(this ObservableCollection<T> source, Func<T, bool> predicate)
        {
            for (int i = 0; i < source.Count; i++)
                if (predicate(source[i]))
                    return i;
            return -1;
        }

        public static void ObservableForEach<T>(this ObservableCollection<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
