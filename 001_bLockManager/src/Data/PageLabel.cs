/*
 * A page-strip entry whose selection flags raise change notices, so the strip restyles when the
 * current page moves.
 */
using Prism.Mvvm;

namespace bLockManager.Data
{
    /// <summary>
    /// One entry of a list page's page strip.
    /// </summary>
    public class PageLabel : BindableBase
    {
        private bool isSelected;
        private bool nextToSelected;

        public PageLabel(int index)
        {
            Index = index;
        }

        public int Index { get; }
        /// <summary>
        /// The index is shown as given, without adding one.
        /// </summary>
        public string Label => Index.ToString();
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
        public bool NextToSelected { get => nextToSelected; set => SetProperty(ref nextToSelected, value); }
    }
}
