using Microsoft.AspNetCore.Components;

namespace JoinWebUI.Shared
{
    /// <summary>
    /// One button or card of NavigationButtonGroup / NavigationCardGroup.
    /// </summary>
    public class NavigationComponentInfo
    {
        public string Title { get; set; }
        public string? Description { get; set; }
        public string? Image { get; set; }
        public string? LinkUrl { get; set; }
        public EventCallback? Callback { get; set; }

        public NavigationComponentInfo(string title, string? description, string? image, string? linkUrl, EventCallback? callback = null)
        {
            Title = title;
            Description = description;
            Image = image;
            LinkUrl = linkUrl;
            Callback = callback;
        }

        /// <summary>
        /// Width of each item, e.g. "320px": as many items per row as fit at minWidth (at most
        /// itemCount), sharing the container width, kept within [minWidth, maxWidth].
        /// </summary>
        public static string ComputeWidth(int minWidth, int maxWidth, int containerWidth, int itemCount)
        {
            int perRow = Math.Max(1, Math.Min(containerWidth / Math.Max(1, minWidth), itemCount));
            return $"{Math.Clamp(containerWidth / perRow, minWidth, maxWidth)}px";
        }
    }
}
