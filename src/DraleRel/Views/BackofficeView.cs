using DraleRel.Controls;
using DraleRel.Handlers;

namespace DraleRel.Views;

/// <summary>
/// The office screen: the articles of the active orders with their tables, and the employees
/// clocked in.
/// </summary>
public class BackofficeView : Form
{
    private readonly DataGridView _articlesDGV = new() { Dock = DockStyle.Fill, AutoGenerateColumns = false };
    private readonly DataGridView _employeesDGV = new() { Dock = DockStyle.Fill };
    private readonly System.Windows.Forms.Timer _refreshTimer = new() { Interval = 2000 };

    public BackofficeView()
    {
        Text = "Backoffice";
        Size = new Size(1024, 768);
        foreach (var grid in new[] { _articlesDGV, _employeesDGV })
        {
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
        _articlesDGV.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        _articlesDGV.Columns.Add(new DataGridViewColumn(new WrappingTextCellTableRef()) { DataPropertyName = "Name", HeaderText = "Vare" });
        _articlesDGV.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "CountFormatted", HeaderText = "Antall" });
        var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 600 };
        split.Panel1.Controls.Add(_articlesDGV);
        split.Panel2.Controls.Add(_employeesDGV);
        Controls.Add(split);
        _refreshTimer.Tick += (_, _) => RefreshView();
        Load += (_, _) =>
        {
            KitchenComHandler.InitKitchenComHandler();
            RefreshView();
            _refreshTimer.Start();
        };
    }

    private void RefreshView()
    {
        _articlesDGV.DataSource = BuildArticleOverview(KitchenComHandler.OrderList.ToList());
        _employeesDGV.DataSource = KitchenComHandler.EmployeeList.ToList();
    }

    /// <summary>
    /// One row per article of the orders not yet claimed: how many are still to be made, of how
    /// many, and at which tables.
    /// </summary>
    internal static List<ArticleOverviewModel> BuildArticleOverview(List<OrderModel> orders) =>
        orders.Where(x => x.Status < OrderOrderlineStatus.Claimed)
            .SelectMany(order => order.Orderlines.Where(x => x.Status < OrderOrderlineStatus.Claimed).Select(ol => (order, ol)))
            .GroupBy(x => x.ol.Description)
            .Select(group => new ArticleOverviewModel
            {
                Name = group.Key,
                Count = (int)group.Sum(x => x.ol.Count),
                CurrentCount = (int)group.Where(x => x.ol.Status < OrderOrderlineStatus.Completed).Sum(x => x.ol.Count),
                ShowTableRef = true,
                TableNos = group.Select(x => x.order.OrderRef).Distinct().ToList(),
            })
            .OrderBy(x => x.Name)
            .ToList();
}
