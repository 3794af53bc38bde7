/*
 * Shows an order's lines as one flat bindable list, grouped by ruleset priority, with a header row
 * before each group whenever there is more than one group. Changes to the source list are posted
 * to the UI thread. There they either place a new line or rebuild the whole grouping. Each group's
 * expanded state lives in ToggleState and is read back from the header rows before a rebuild.
 * After each regroup the matching order's rule list is refreshed and two redraw events are posted
 * for the view.
 */
using DraleRel.Handlers;
using DraleRel.Models;
using DraleRel.Models.OrderlineRules;
using System.ComponentModel;

namespace DraleRel.Controls
{
    public class GroupedBindingList : BindingList<OrderlineModel>
    {
        public BindingList<OrderlineModel> OriginalList { get; }
        public bool FinishedOrder { get; }
        /// <summary>
        /// SortedDictionary keeps keys in Priority order (the enum's underlying values), so the
        /// groups and their headers come out in that order.
        /// </summary>
        public SortedDictionary<Priority, BindingList<OrderlineModel>> GroupedOrderlineDict { get; private set; } = new();
        /// <summary>
        /// True means expanded: the initial value is the inverse of StartCollapsed, and a priority
        /// with no entry is treated as true when grouping.
        /// </summary>
        public Dictionary<Priority, bool> ToggleState { get; private set; } = new();
        public event EventHandler<EventArgs>? RefreshCollapses;
        public event EventHandler<EventArgs>? LayoutNeedsUpdate;

        public GroupedBindingList(BindingList<OrderlineModel> list, bool finishedOrder)
        {
            OriginalList = list;
            FinishedOrder = finishedOrder;
            InitializeToggleState();
            GroupBy();
            // The handler is attached only after the first grouping is built, so building in the
            // constructor raises no posted rebuilds.
            OriginalList.ListChanged += OriginalList_ListChanged;
        }

        private void InitializeToggleState()
        {
            foreach (Priority priority in OriginalList.Select(x => x.OrderlineRuleset.Priority).Distinct())
            {
                // Only priorities present at construction get an entry here. Priorities first seen
                // later fall back to expanded in GroupBy.
                ToggleState[priority] = !Properties.Settings.Default.StartCollapsed;
            }
        }

        private void OriginalList_ListChanged(object? sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // Handlers run later on the UI thread, when e.NewIndex may no longer point at
                    // the added line, so the line is taken when the event is raised.
                    var added = OriginalList[e.NewIndex];
                    KitchenComHandler.UIThread.Post(_ =>
                    {
                        AddNewOrderline(added);
                    }, null);
                    break;
                case ListChangedType.ItemDeleted:
                case ListChangedType.Reset:
                    KitchenComHandler.UIThread.Post(_ =>
                    {
                        RebuildAll();
                    }, null);
                    break;
                case ListChangedType.ItemChanged:
                    // A ruleset change can move a line to another priority group, and in a finished
                    // order a status change or a reset item can hide or show it; other property
                    // changes leave the grouping as it is.
                    if (e.PropertyDescriptor?.Name == "OrderlineRuleset" || (FinishedOrder && e.PropertyDescriptor?.Name is null or "Status"))
                    {
                        KitchenComHandler.UIThread.Post(_ =>
                        {
                            RebuildAll();
                        }, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Files the line under its priority, then regroups the flat list from OriginalList and
        /// posts the view events.
        /// </summary>
        private void AddNewOrderline(OrderlineModel orderline)
        {
            if (!GroupedOrderlineDict.TryGetValue(orderline.OrderlineRuleset.Priority, out var items))
            {
                items = [];
                GroupedOrderlineDict[orderline.OrderlineRuleset.Priority] = items;
            }
            items.Add(orderline);
            GroupBy();
            TriggerEvents();
        }

        private void RebuildAll()
        {
            GroupedOrderlineDict.Clear();
            GroupBy(reset: true);
            UpdateOrderModel();
            TriggerEvents();
        }


        private void TriggerEvents()
        {
            KitchenComHandler.UIThread.Post(_ =>
            {
                RefreshCollapses?.Invoke(this, EventArgs.Empty);
                LayoutNeedsUpdate?.Invoke(this, EventArgs.Empty);
            }, null);
        }

        public void GroupBy(bool reset = false)
        {
            if (reset)
            {
                // Headers must be read before ClearItems below removes them; otherwise a user's
                // collapse choices would be lost on rebuild.
                foreach (var header in this.OfType<OrderlineHeader>())
                {
                    ToggleState[header.OrderlineRuleset.Priority] = header.IsToggled;
                }
            }
            GroupedOrderlineDict.Clear();
            foreach (OrderlineModel item in OriginalList)
            {
                // Finished orders hide lines whose status is Completed or later, so a group may end up
                // with no visible lines.
                if (FinishedOrder && item.Status >= OrderOrderlineStatus.Completed)
                {
                    continue;
                }
                if (!GroupedOrderlineDict.TryGetValue(item.OrderlineRuleset.Priority, out var items))
                {
                    items = [];
                    GroupedOrderlineDict[item.OrderlineRuleset.Priority] = items;
                }
                items.Add(item);
            }
            // Suppresses one ListChanged per Add during the rebuild. Two groups of three lines
            // give eight silent Adds, then a single ResetBindings tells bound controls to reload.
            RaiseListChangedEvents = false;
            ClearItems();
            foreach ((Priority priority, BindingList<OrderlineModel> orderlines) in GroupedOrderlineDict)
            {
                if (orderlines.Count == 0)
                {
                    continue;
                }
                // A priority missing from ToggleState is shown expanded.
                bool toggleState = ToggleState.TryGetValue(priority, out bool val) ? val : true;
                // With a single group no header is added, so the list holds only lines and that
                // group cannot be collapsed through a header.
                if (GroupedOrderlineDict.Count > 1)
                {
                    OrderlineRuleModel rl = orderlines[0].OrderlineRuleset;
                    // The header borrows the first line's ruleset, so its priority matches the
                    // group. That priority is the key used when its IsToggled is saved on the next
                    // reset.
                    OrderlineHeader header = new OrderlineHeader
                    {
                        Count = 0M,
                        Description = priority == Priority.Other ? "Annet" : rl.Name,
                        DisplayTimer = "",
                        OrderlineRuleset = rl,
                        IsToggled = toggleState,
                    };
                    Add(header);
                }

                // A true OlSortingOrder sorts each group by ArticleNo ascending, and false sorts
                // it descending.
                foreach (var item in GlobalVariables.OlSortingOrder
                    ? orderlines.OrderBy(x => x.ArticleNo)
                    : orderlines.OrderByDescending(x => x.ArticleNo))
                {
                    Add(item);
                }
            }
            RaiseListChangedEvents = true;
            ResetBindings();
            UpdateOrderModel();
            TriggerEvents();
        }

        private void UpdateOrderModel()
        {
            // An empty list has no line to take an OrderID from.
            if (OriginalList.Count == 0)
            {
                return;
            }
            var orderModel = KitchenComHandler.OrderList.FirstOrDefault(x => x.OrderID == OriginalList[0].OrderID);
            if (orderModel != null)
            {
                // DistinctBy keeps the first ruleset seen for each ID. The result is then ordered
                // by priority, the same order the groups use.
                orderModel.AllOrderlineRules = OriginalList.Select(x => x.OrderlineRuleset).DistinctBy(x => x.ID).OrderBy(x => x.Priority).ToList();
            }
        }
    }
}
