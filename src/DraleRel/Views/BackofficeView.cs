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
        _articlesDGV.Columns.Add(new DataGridViewColumn(new WrappingTextCellTableRef()) { DataPropertyName = "Name", HeaderText = "Vare" });
        _articlesDGV.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "CountFormatted", HeaderText = "Antall" });
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.Controls.Add(_articlesDGV, 0, 0);
        layout.Controls.Add(_employeesDGV, 1, 0);
        Controls.Add(layout);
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
        // Mono asks a cell for its size without a width, which WrappingTextCellTableRef leaves to
        // the plain cell, so each row gets a line for the name and one for each table here.
        foreach (DataGridViewRow row in _articlesDGV.Rows)
        {
            row.Height = (((ArticleOverviewModel)row.DataBoundItem).TableNos.Count + 1) * _articlesDGV.Font.Height + 8;
        }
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
