/*
 * Builds the filter page's choices: two fixed tag rows, and one row for each distinct non-empty
 * retailer name among the receipts from GetSolvoRixData, in sorted order. DateFilter starts at
 * today and broadcasts "DateChanged" only when the value really changes. Each AccordionNode
 * section and each ItemFilterModel row carries its own toggle command and raises PropertyChanged
 * so the page follows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SolvoRix.Business;
using SolvoRix.Model;
using SolvoRix.Utils;
using Xamarin.Forms;

namespace SolvoRix.ViewModel
{
    /// <summary>
    /// FilterPage's binding context: the chosen date, the tags, the retailers of the kept receipts
    /// and the three sections that open and close.
    /// </summary>
    public class FilterPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at today, unlike FilterModel.DateFilter, where MinValue means no date.
        /// </summary>
        DateTime _dateFilter = DateTime.Today;

        public FilterPageViewModel()
        {
            ListTagsModel = new ObservableCollection<ItemFilterModel>
            {
                new ItemFilterModel(Constant.Name.BUSINESS),
                new ItemFilterModel(Constant.Name.PERSONAL)
            };

            var business = new QRCodeBusiness();
            var names = new List<string>();
            // The enumerator is walked by hand; each receipt's retailer is looked up by
            // RetailerId, and a missing retailer or an empty name is skipped through ?. and
            // IsNullOrEmpty.
            var receipts = business.GetSolvoRixData();
            while (receipts.MoveNext())
            {
                var name = business.GetRetailersData(receipts.Current.RetailerId)?.Name;
                // Contains is an exact, case-sensitive match, so names differing only in case each
                // get a row.
                if (!string.IsNullOrEmpty(name) && !names.Contains(name))
                {
                    names.Add(name);
                }
            }
            // For example, receipts whose retailers are named B, A, B give two rows, A then B.
            ListRetailerModel = new ObservableCollection<ItemFilterModel>(names.OrderBy(n => n).Select(n => new ItemFilterModel(n)));
        }

        /// <summary>
        /// Sends "DateChanged" with this model when the date changes.
        /// </summary>
        public DateTime DateFilter
        {
            get => _dateFilter;
            set
            {
                // An equal value returns early, so neither PropertyChanged nor the message is
                // raised.
                if (_dateFilter.Equals(value))
                {
                    return;
                }
                _dateFilter = value;
                OnPropertyChanged(nameof(DateFilter));
                // The sender is this view model, so only subscribers registered for
                // FilterPageViewModel receive it.
                MessagingCenter.Send(this, "DateChanged");
            }
        }

        public ObservableCollection<ItemFilterModel> ListTagsModel { get; }
        public ObservableCollection<ItemFilterModel> ListRetailerModel { get; }

        public AccordionNode DateAccordionNode { get; } = new AccordionNode();
        public AccordionNode TagAccordionNode { get; } = new AccordionNode();
        public AccordionNode RetailerAccordionNode { get; } = new AccordionNode();

        /// <summary>
        /// A section of the page; its command opens or closes it.
        /// </summary>
        public class AccordionNode : BaseViewModel
        {
            bool _isExpanded;

            public AccordionNode()
            {
                ExpandContractAccordion = new Command(() => IsExpanded = !IsExpanded);
            }

            public bool IsExpanded
            {
                get => _isExpanded;
                // Raises PropertyChanged on every set, even when the value is unchanged.
                set
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }

            public ICommand ExpandContractAccordion { get; }
        }

        /// <summary>
        /// A tag or retailer row; its command selects or deselects it.
        /// </summary>
        public class ItemFilterModel : BaseViewModel
        {
            bool _isSelected;
            /// <summary>
            /// Starts black; nothing in this file changes it.
            /// </summary>
            Color _textColor = Color.Black;

            public ItemFilterModel(string name)
            {
                Name = name;
                // This command flips IsSelected, not an expansion state.
                ExpandContractAccordion = new Command(() => IsSelected = !IsSelected);
            }

            public string Name { get; }

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

            public Color TextColor
            {
                get => _textColor;
                set
                {
                    _textColor = value;
                    OnPropertyChanged(nameof(TextColor));
                }
            }

            public ICommand ExpandContractAccordion { get; }
        }
    }
}
