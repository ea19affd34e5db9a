/*
 * Base for paged, sortable list view models whose subclasses supply RefreshCollectionAsync to load
 * a page. UpdatePaging turns PageIndex and PageCount into a row of PageLabel items, marks the
 * selected label and its neighbours, and sizes the strip. The paging commands read SelectedPage
 * and the last label, then call RefreshCollectionAsync with a target page. The sort commands store
 * a property and direction, which subclasses read through OrderByParameter, then refresh with no
 * page index. None of these callers await the returned task.
 */
using bLockManager.Data;
using DraneTra.ClientLibrary;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public abstract class ResourceCollectionViewModelBase : ViewModelBase
    {
        private string orderByPropertyName;
        /// <summary>
        /// Descending until a sort command sets a direction.
        /// </summary>
        private DraneTra.ClientLibrary.OrderByDirection orderByDirection = DraneTra.ClientLibrary.OrderByDirection.Descending;
        /// <summary>
        /// Page numbers are 1-based; UpdatePaging turns 0 into 1.
        /// </summary>
        private int pageIndex = 1;
        private int pageCount = 1;
        private int pageSize = 25;
        /// <summary>
        /// 35 is the width of one label, matching the per-label width used in UpdatePaging.
        /// </summary>
        private int collectionWidth = 35;
        private int listIndex;
        private int resultCount;
        private PageLabel selectedPage;
        /// <summary>
        /// Defaults to Ascending, the enum's first member, so the first sort through ExecuteSortCmd
        /// is ascending.
        /// </summary>
        private ListSortDirection lastSortDirection;
        /// <summary>
        /// Holds the last property sorted through ExecuteSortCmd, so a repeat click can be
        /// detected.
        /// </summary>
        private string propertyString;
        private bool ascending;


        public string PropertyString
        {
            get
            {
                return propertyString;
            }
            set
            {
                SetProperty(ref propertyString, value);
            }
        }

        public bool Ascending
        {
            get
            {
                return ascending;
            }
            set
            {
                SetProperty(ref ascending, value);
            }
        }

        public int ResultCount
        {
            get
            {
                return resultCount;
            }

            set
            {
                SetProperty(ref resultCount, value);
            }
        }

        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                SetProperty(ref pageIndex, value);
            }
        }

        public int PageCount
        {
            get
            {
                return pageCount;
            }
            set
            {
                SetProperty(ref pageCount, value);
            }
        }

        public int ListIndex
        {
            get
            {
                return listIndex;
            }
            set
            {
                SetProperty(ref listIndex, value);
            }
        }

        public int CollectionWidth
        {
            get
            {
                return collectionWidth;
            }
            set
            {
                SetProperty(ref collectionWidth, value);
            }
        }

        public int PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                // Prism runs the callback only when the value actually changes; the reload
                // restarts at page 1 because page boundaries shift with the size.
                SetProperty(ref pageSize, value, () => { RefreshCollectionAsync(1); });
            }
        }

        public ObservableCollection<PageLabel> PageCollection { get; set; }

        public PageLabel SelectedPage
        {
            get
            {
                return selectedPage;
            }

            set
            {
                SetProperty(ref selectedPage, value);
            }
        }

        protected DraneTra.ClientLibrary.OrderByDirection OrderByDirection
        {
            get
            {
                return orderByDirection;
            }

            set
            {
                SetProperty(ref orderByDirection, value);
            }
        }

        protected string OrderByPropertyName
        {
            get
            {
                return orderByPropertyName;
            }

            set
            {
                SetProperty(ref orderByPropertyName, value);
            }
        }

        /// <summary>
        /// Returns null when no property is set, otherwise a single ordering entry built from the
        /// two fields above.
        /// </summary>
        protected OrderByParameter[] OrderByParameter
        {
            get
            {
                if (string.IsNullOrEmpty(OrderByPropertyName))
                    return null;
                else
                    return new[] { new DraneTra.ClientLibrary.OrderByParameter(OrderByPropertyName, OrderByDirection) };
            }
        }

        /// <summary>
        /// The tuple is nullable so a binding can pass null, which ExecuteSortCommand ignores.
        /// </summary>
        private DelegateCommand<(string propertyName, ListSortDirection sortDirection)?> sortCommand;
        public DelegateCommand<(string propertyName, ListSortDirection sortDirection)?> SortCommand =>
            sortCommand ?? (sortCommand = new DelegateCommand<(string propertyName, ListSortDirection sortDirection)?>(ExecuteSortCommand));

        private DelegateCommand navFirstPage;
        public DelegateCommand NavFirstPage =>
            navFirstPage ?? (navFirstPage = new DelegateCommand(ExecuteNavFirstPage));

        private DelegateCommand navBackPage;
        public DelegateCommand NavBackPage =>
            navBackPage ?? (navBackPage = new DelegateCommand(ExecuteNavBackPage));


        private DelegateCommand navForwardPage;
        public DelegateCommand NavForwardPage =>
            navForwardPage ?? (navForwardPage = new DelegateCommand(ExecuteNavForwardPage));

        private DelegateCommand navLastPage;
        public DelegateCommand NavLastPage =>
            navLastPage ?? (navLastPage = new DelegateCommand(ExecuteNavLastPage));

        public DelegateCommand<PageLabel> SelectPageCmd { get; }

        abstract protected Task RefreshCollectionAsync(int? newPageIndex = null);

        /// <summary>
        /// Reloads at the clicked label's 1-based index.
        /// </summary>
        protected void SelectPage(PageLabel pageLabel)
        {
            RefreshCollectionAsync(pageLabel.Index);
        }

        DelegateCommand<string> sortCmd;
        public DelegateCommand<string> SortCmd=>
            sortCmd ?? (sortCmd = new DelegateCommand<string>(ExecuteSortCmd));

        protected void ExecuteSortCmd(string sort)
        {
            // On Android this returns at once and changes no sort state.
            if (Device.RuntimePlatform == Device.Android)
                return;

            // A repeat click on the same property flips the direction; a new property keeps the
            // current one. For example, Name, Name, then Date sorts ascending, descending, then
            // Date descending.
            if (!string.IsNullOrWhiteSpace(PropertyString) && sort.Equals(PropertyString))
               lastSortDirection= lastSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            if (lastSortDirection == ListSortDirection.Ascending)
                Ascending = true;
            else
                Ascending = false;

            // PropertyString is updated only after sorting, so the comparison above always sees
            // the previous property.
            ExecuteSortCommand((sort, lastSortDirection));
            PropertyString = sort;
        }

        public ResourceCollectionViewModelBase(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            SelectPageCmd = new DelegateCommand<PageLabel>(SelectPage);

            PageCollection = new ObservableCollection<PageLabel>();
            // One page until the first load, so the paging commands have a page to start from.
            UpdatePaging();
        }

        /// <summary>
        /// Relies on SelectedPage, which the constructor's UpdatePaging call has already set.
        /// </summary>
        protected void ExecuteNavFirstPage()
        {
            if (SelectedPage.Index != 1)
                RefreshCollectionAsync(1);
        }

        /// <summary>
        /// Page 1 has no previous page; otherwise the target is one lower.
        /// </summary>
        protected void ExecuteNavBackPage()
        {
            if (SelectedPage.Index != 1)
                RefreshCollectionAsync(SelectedPage.Index - 1);
        }

        protected void ExecuteNavForwardPage()
        {
            // The last page comes from PageCollection, which UpdatePaging fills.
            int lastPageIndex = PageCollection.Last().Index;
            if (SelectedPage.Index != lastPageIndex)
                RefreshCollectionAsync(SelectedPage.Index + 1);
        }

        /// <summary>
        /// Does nothing when the last label is already selected.
        /// </summary>
        protected void ExecuteNavLastPage()
        {
            int lastPageIndex = PageCollection.Last().Index;
            if (SelectedPage.Index != lastPageIndex)
                RefreshCollectionAsync(lastPageIndex);
        }

        /// <summary>
        /// Rebuilds the page strip from PageIndex and PageCount, then selects the current label.
        /// For example, PageIndex 5 with PageCount 3 is clamped to 3, giving labels 1 to 3 with
        /// label 3 selected and label 2 marked next to it.
        /// </summary>
        protected void UpdatePaging()
        {
            PageCollection.Clear();
            // These clamps keep PageIndex within 1..PageCount, so the ElementAt call below stays
            // in range even when the counts are zero.
            if (PageIndex == 0)
                PageIndex = 1;
            if (PageCount == 0)
                PageCount = 1;
            if (PageIndex > PageCount)
                PageIndex = PageCount;
            for (int i = 1; i <= PageCount; i++)
                PageCollection.Add(new PageLabel(i));
            // For example, 3 pages give 105 and 10 pages give 350, which is capped to 150 below.
            int width = PageCollection.Count * 35;

            SelectedPage = PageCollection.ElementAt(PageIndex - 1);
            PageCollection.ElementAt(PageIndex - 1).IsSelected = true;
            // On page 1 the index is -1, so ElementAt throws and the catch skips marking a left
            // neighbour.
            try
            {
                PageCollection.ElementAt(PageIndex - 2).NextToSelected = true;
            }
            catch
            {

            }
            // On the last page this index is past the end, so the right neighbour is skipped the
            // same way.
            try
            {
                PageCollection.ElementAt(PageIndex).NextToSelected = true;
            }
            catch
            {

            }
            // These bound values are set on the main thread; ListIndex is the 0-based position of
            // the selected label.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (width > 150)
                    CollectionWidth = 150;
                else
                    CollectionWidth = width;
                ListIndex = PageIndex - 1;
            });
        }

        /// <summary>
        /// Writes the backing fields directly, so no change notification is raised for them. It
        /// then refreshes with no page index, leaving the page choice to the subclass.
        /// </summary>
        protected void ExecuteSortCommand((string propertyName, ListSortDirection sortDirection)? orderByParameters)
        {
            if (orderByParameters == null)
                return;
            orderByPropertyName = orderByParameters.Value.propertyName;
            orderByDirection = orderByParameters.Value.sortDirection == ListSortDirection.Ascending ? DraneTra.ClientLibrary.OrderByDirection.Ascending : DraneTra.ClientLibrary.OrderByDirection.Descending;
            RefreshCollectionAsync();
        }
    }
}
