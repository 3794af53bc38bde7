using DraleRel.ControlOverrides;
using Microsoft.Extensions.Logging;

namespace DraleRel.Controls;

/// <summary>
/// A ticket ("bong") for one order: its reference on top, a row for the SMS button, and its lines
/// grouped by course with their timers.
/// </summary>
public class BaseBong : UserControl
{
    private readonly ILogger<BaseBong> _logger;

    public OrderModel Order { get; }
    public DataGridView OrderlinesDGV { get; } = new();
    public Button OrderRefBtn { get; } = new();
    public TableLayoutPanel OrderInfoTLP { get; } = new();

    public event EventHandler? SMSSent;

    /// <summary>
    /// finishedOrder is handed on to the grouped line list; the ticket itself does not use it.
    /// </summary>
    public BaseBong(OrderModel order, ILogger<BaseBong> logger, bool finishedOrder)
    {
        Order = order;
        _logger = logger;
        Width = 300;
        Margin = new Padding(6);
        BackColor = GlobalVariables.BongColor;
        BorderStyle = BorderStyle.FixedSingle;

        OrderRefBtn.Dock = DockStyle.Top;
        OrderRefBtn.Height = 44;
        OrderRefBtn.Font = new Font(Font.FontFamily, 14F, FontStyle.Bold);
        // A blank or whitespace reference falls back to the order ID, the same rule the customer
        // display uses.
        OrderRefBtn.Text = string.IsNullOrWhiteSpace(order.OrderRef) ? order.OrderID.ToString() : order.OrderRef;

        // Row 1 holds the SMS button; the panel stays hidden until a ticket shows it.
        var smsBtn = new Button { Text = "Send SMS", Dock = DockStyle.Fill };
        smsBtn.Click += SmsBtn_Click;
        OrderInfoTLP.Dock = DockStyle.Top;
        OrderInfoTLP.ColumnCount = 1;
        OrderInfoTLP.RowCount = 2;
        OrderInfoTLP.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
        OrderInfoTLP.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
        OrderInfoTLP.Controls.Add(smsBtn, 0, 1);
        OrderInfoTLP.Height = 0;
        OrderInfoTLP.Visible = false;

        OrderlinesDGV.Dock = DockStyle.Fill;
        OrderlinesDGV.AutoGenerateColumns = false;
        OrderlinesDGV.ReadOnly = true;
        OrderlinesDGV.AllowUserToAddRows = false;
        OrderlinesDGV.AllowUserToResizeRows = false;
        OrderlinesDGV.RowHeadersVisible = false;
        OrderlinesDGV.ColumnHeadersVisible = false;
        OrderlinesDGV.ScrollBars = ScrollBars.None;
        OrderlinesDGV.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        OrderlinesDGV.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        OrderlinesDGV.BackgroundColor = GlobalVariables.BongColor;
        OrderlinesDGV.BorderStyle = BorderStyle.None;
        OrderlinesDGV.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        // Selected rows keep their normal text colour, so a click does not change how the ticket
        // reads.
        OrderlinesDGV.DefaultCellStyle.SelectionForeColor = OrderlinesDGV.DefaultCellStyle.ForeColor;
        // "0.##" drops trailing zeros: 2 shows as "2", 1.5 as "1.5", 0.333 as "0.33".
        OrderlinesDGV.Columns.Add(new DataGridViewColumn(new VisableCountDataCell { Style = { Format = "0.##" } }) { DataPropertyName = "Count", Width = 40 });
        OrderlinesDGV.Columns.Add(new DataGridViewColumn(new WrappingTextCell()) { DataPropertyName = "Description", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
        OrderlinesDGV.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "DisplayTimer", Width = 70 });

        var list = new GroupedBindingList(order.Orderlines, finishedOrder);
        // Collapse toggles and layout changes in the list reach the ticket only through these two
        // events.
        list.RefreshCollapses += (_, _) => RefreshCollapses();
        list.LayoutNeedsUpdate += (_, _) => UpdateLayoutSize();
        OrderlinesDGV.DataSource = list;

        // Docking runs from the last added control to the first, so the reference takes the top,
        // the info panel sits below it and the grid fills what is left.
        Controls.Add(OrderlinesDGV);
        Controls.Add(OrderInfoTLP);
        Controls.Add(OrderRefBtn);
    }

    /// <summary>
    /// The handler is async void, so every exception has to be caught here. SMSSent is raised only
    /// after a send that did not throw.
    /// </summary>
    private async void SmsBtn_Click(object? sender, EventArgs e)
    {
        try
        {
            await SMSService.SendSMS(Order);
            SMSSent?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Could not send SMS for order {Order.OrderID}");
        }
    }

    /// <summary>
    /// Hides the lines of collapsed course groups; a list without headers hides nothing.
    /// </summary>
    private void RefreshCollapses()
    {
        if (OrderlinesDGV.DataSource is not GroupedBindingList list || !list.Any(x => x is OrderlineHeader)) return;
        // Hiding the row at the currency manager's position throws while binding is active, so
        // binding is suspended around the loop.
        var cm = (CurrencyManager)BindingContext[list];
        cm.SuspendBinding();
        foreach (DataGridViewRow row in OrderlinesDGV.Rows)
        {
            if (row.DataBoundItem is OrderlineModel ol and not OrderlineHeader)
            {
                // A line stays visible unless its course priority has a toggle entry set to
                // closed; a course with no entry counts as open.
                row.Visible = !list.ToggleState.TryGetValue(ol.OrderlineRuleset.Priority, out bool open) || open;
            }
        }
        cm.ResumeBinding();
        UpdateLayoutSize();
    }

    /// <summary>
    /// Fits the ticket's height to its reference, its info panel and its visible rows.
    /// </summary>
    public void UpdateLayoutSize()
    {
        // Rows are resized first so wrapped text has its final height before the heights are
        // summed.
        OrderlinesDGV.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
        int rows = OrderlinesDGV.Rows.Cast<DataGridViewRow>().Where(x => x.Visible).Sum(x => x.Height);
        // With the panel hidden and three visible rows of 22: 44 + 0 + 66 + 4 = 114.
        Height = OrderRefBtn.Height + (OrderInfoTLP.Visible ? OrderInfoTLP.Height : 0) + rows + 4;
    }

    public Color GetOrderlineHeaderColor(OrderlineHeader header) => GlobalVariables.OrderlineHeaderColor;

    /// <summary>
    /// Stages without a colour, such as Stage0, keep the colour passed in.
    /// </summary>
    public Color GetActionColorOr(Color color, ActionRequired actionRequired) =>
        GlobalVariables.ActionStageColors.TryGetValue(actionRequired, out var actionColor) ? actionColor : color;
}
