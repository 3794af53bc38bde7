using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DraleRel.Handlers;
using DraleRel.Properties;
using SmsService;
using static DraleRel.Tests.TestSupport;

namespace DraleRel.Tests;

public class SmsAndPagerTests
{
    public SmsAndPagerTests()
    {
        ResetDatabase();
        Settings.Default.CustomerSMSPassword = En_Decypt.PasswordHashing.Encrypt("hemmelig");
        // With OrderID 7 and OrderRef "12", this template becomes "Ordre 12 (7) er klar". For
        // order 9 with an empty reference, the tests expect "Ordre 9 (9)", so the id stands in for
        // the missing reference.
        Settings.Default.SMSMessageText = "Ordre {orderRef} ({orderId}) er klar";
        GlobalVariables.LicenseNo = "1000";
    }

    private static SmsServer StartSmsService(int balance)
    {
        // Binding to port 0 lets the system choose a free port. The listener is stopped at once so
        // the server can take that same port, and the settings URL points there.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Settings.Default.SMSServiceUrl = $"http://127.0.0.1:{port}/SMS.asmx";
        return new SmsServer(port, "1000", "hemmelig", balance);
    }

    [Fact]
    public async Task SendSMS_sends_the_settings_text_to_a_norwegian_mobile_number_only()
    {
        using var service = StartSmsService(100);

        await SMSService.SendSMS(new OrderModel { OrderID = 7, OrderRef = "12", DeliveryPhone = "+47 912 34 567" });
        // Of these three numbers, only the first and the third are expected to be sent. The number
        // starting with 2 must be skipped.
        await SMSService.SendSMS(new OrderModel { OrderID = 8, OrderRef = "", DeliveryPhone = "22334455" });
        await SMSService.SendSMS(new OrderModel { OrderID = 9, OrderRef = "", DeliveryPhone = "41234567" });

        Assert.Equal(new[] { "+47 912 34 567: Ordre 12 (7) er klar", "41234567: Ordre 9 (9) er klar" }, service.Sent);
        // With a balance of 100, no warning is written for the kitchen.
        Assert.Empty(DraleRel.DBUtilities.DBQueries.GetMessages());
    }

    [Fact]
    public async Task A_balance_reaching_a_threshold_warns_the_kitchen()
    {
        // The server starts at 11, and after one send the warning reports 10 messages left.
        using var service = StartSmsService(11);

        await SMSService.SendSMS(new OrderModel { OrderID = 7, OrderRef = "12", DeliveryPhone = "91234567" });

        var warning = Assert.Single(DraleRel.DBUtilities.DBQueries.GetMessages());
        Assert.Equal((MessageRecipient.Kitchen, "Du har 10 SMSer igjen. Kan være lurt å fylle på."), (warning.Recipient, warning.Message));
    }

    [Fact]
    public async Task TestSMSConnection_answers_true_only_with_the_right_password()
    {
        using var service = StartSmsService(5);

        Assert.True(await SMSService.TestSMSConnection("hemmelig", "91234567"));
        Assert.False(await SMSService.TestSMSConnection("feil", "91234567"));
        // Only one message is recorded, so the test connection with the wrong password sends
        // nothing.
        Assert.Single(service.Sent);
    }

    [Fact]
    public void An_order_that_leaves_claimed_gets_its_sms_and_a_cancelled_one_none()
    {
        using var service = StartSmsService(100);
        Settings.Default.CustomerSMSEnabled = true;
        // Order 3 gets a phone number in the database, and the next feed pass carries it into the
        // in-memory order.
        Sql("UPDATE Orders SET DeliveryPhone = @p0 WHERE OrderID = @p1", "98765432", 3);
        PollFeed();
        // Order 12 is closed in the POS and leaves cancelled; takeaway 14 is claimed.
        Sql("UPDATE Orders SET Closed = 1 WHERE OrderID = @p0", 1);
        PollFeed();
        // Every line of order 3 is claimed in memory, and then the private static RemoveOrders
        // runs. The null target works because the method is static.
        foreach (var line in Order(3).Orderlines) line.Status = OrderOrderlineStatus.Claimed;
        CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);

        // This waits up to ten seconds for the first SMS, then half a second more, so that an
        // unwanted SMS for the cancelled order 12 would also show up before the exact check.
        for (int i = 0; i < 100 && service.Sent.Count == 0; i++) Thread.Sleep(100);
        Thread.Sleep(500);
        Assert.Equal(new[] { "98765432: Ordre 14 (3) er klar" }, service.Sent);
    }

    [Fact]
    public void A_claimed_order_with_a_numeric_reference_calls_its_pager_once()
    {
        PollFeed();
        var folder = Path.Combine(DbFolder, "pager");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        // socat joins two pseudo-terminals. The program writes to the transmitter end and the test
        // reads whatever arrives at the device end.
        using var socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={folder}/transmitter pty,raw,echo=0,link={folder}/device") { UseShellExecute = false })!;
        try
        {
            // This waits up to five seconds for socat to create the link before the port is set
            // and the device is opened.
            for (int i = 0; i < 50 && !File.Exists($"{folder}/device"); i++) Thread.Sleep(100);
            Settings.Default.PucksEnabled = true;
            Settings.Default.PucksComPort = $"{folder}/transmitter";
            var received = new StringBuilder();
            using var device = new FileStream($"{folder}/device", FileMode.Open, FileAccess.Read);
            // A background task copies each byte it receives, and it locks the builder because the
            // assertion reads it from the test thread.
            Task.Run(() =>
            {
                int b;
                while ((b = device.ReadByte()) >= 0) lock (received) received.Append((char)b);
            });

            var order = Order(1);
            foreach (var line in order.Orderlines) line.Status = OrderOrderlineStatus.Claimed;
            CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
            PollFeed();
            // RemoveOrders runs twice, with a feed pass between the two. Exactly one "12\r\n" is
            // expected, so the order is paged only once and its Notified flag is stored.
            CallPrivate(typeof(KitchenComHandler), "RemoveOrders", null);
            Thread.Sleep(1000);

            lock (received) Assert.Equal("12\r\n", received.ToString());
            Assert.True(order.NotifiedFinishedOrder);
            Assert.Equal(true, Sql("SELECT Notified FROM zKitchenAppOrdersStatus WHERE OrderRef = 1"));
        }
        finally
        {
            // Killing socat in finally ends it even when an assertion fails.
            socat.Kill();
        }
    }
}
