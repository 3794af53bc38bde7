using System.IO.Ports;

namespace DraleRel.Handlers;

/// <summary>
/// Calls a customer's pager ("puck") through the transmitter on the serial port named by the
/// PucksComPort setting: the pager number is written as text, ended by CR LF.
/// </summary>
public static class SerialPortComHandler
{
    public static void SendMessage(int puckNo)
    {
        try
        {
            using var port = new SerialPort(Properties.Settings.Default.PucksComPort, 9600);
            port.Open();
            port.Write($"{puckNo}\r\n");
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger($"Could not call pager {puckNo}", ex);
        }
    }
}
