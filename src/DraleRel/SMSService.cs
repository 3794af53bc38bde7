/*
 * Sends order SMS messages through a generated SOAP client. SendSMS builds its text from a
 * settings template and sends it with the license number and the decrypted SMS password. When the
 * balance reaches certain levels, it also posts a database message to the kitchen.
 * TestSMSConnection sends a fixed test text with a password supplied by the caller. Both send only
 * when the number matches the phone pattern, and both log known failure results.
 */
using System.Text.RegularExpressions;
using DraleRel.DBUtilities;
using DraleRel.Models;
using ServiceReferences;

namespace DraleRel;

public static class SMSService
{
    public static async Task SendSMS(OrderModel order)
    {
        var deliveryPhone = order.DeliveryPhone ?? "";
        // Spaces are removed before matching: an optional +47 or 47 prefix, then 8 digits starting
        // with 4 or 9. Example: "+47 900 00 000" becomes "+4790000000" and matches, while "22 33
        // 44 55" starts with 2 and is skipped without any log entry.
        if (Regex.Match(deliveryPhone.Replace(" ", ""), "^(\\+47|47|)[49][0-9]{7,7}$").Success)
        {
            // A blank OrderRef falls back to the order id, which fills the {orderRef} placeholder
            // below.
            var orderRef = string.IsNullOrWhiteSpace(order.OrderRef) ? order.OrderID.ToString() : order.OrderRef;

            var message = Properties.Settings.Default.SMSMessageText.Replace("{orderRef}", orderRef).Replace("{orderId}", order.OrderID.ToString());

            var smsClient = new SMSSoapClient(SMSSoapClient.EndpointConfiguration.SMSSoap12);

            // The recipient sent is DeliveryPhone as entered, spaces included, not the stripped
            // form used for matching.
            var sendRequest = new SendV2Request(new SendV2RequestBody(
                                GlobalVariables.LicenseNo,
                                En_Decypt.PasswordHashing.Decrypt(Properties.Settings.Default.CustomerSMSPassword),
                                new ArrayOfString() { order.DeliveryPhone ?? "" },
                                message,
                                null));

            var response = await smsClient.SendV2Async(sendRequest);


            if (response.Body.SendV2Result.Result == SendV2ResultEnum.OK)
            {
                var smsCount = response.Body.SendV2Result.SMSCount;
                // Warnings fire only when the remaining count is exactly 50, 10 or 0, not on every
                // send below those levels.
                if (smsCount == 50 || smsCount == 10 || smsCount == 0)
                {
                    var balanceText = smsCount > 0 ? $"Du har {smsCount} SMSer igjen. Kan være lurt å fylle på." :
                        "Du har ingen SMSer igjen. Ta kontakt med forhandler for å kunne fortsette å sende SMS til kunden.";
                    DBQueries.WriteMessageToDB(string.Empty, balanceText, MessageRecipient.Kitchen);
                }
                Logger.GeneralLogger("SMS was sent successfully");
            }
            if (response.Body.SendV2Result.Result == SendV2ResultEnum.LicenceNoNotValid)
            {
                Logger.GeneralLogger("*Incorrect setting* SMS service password is incorrect");
            }
            if (response.Body.SendV2Result.Result == SendV2ResultEnum.BalanceToLow)
            {
                Logger.GeneralLogger("No SMS left on this licenseNo");
            }
        }

    }

   
    public static async Task<bool> TestSMSConnection(string password, string recipientPhoneNo)
    {
        // The license number is read from the database on every test, not from GlobalVariables.
        var licenseNo = DBQueries.GetLicenseNo();

        if (Regex.Match(recipientPhoneNo.Replace(" ", ""), "^(\\+47|47|)[49][0-9]{7,7}$").Success)
        {
            var smsClient = new SMSSoapClient(SMSSoapClient.EndpointConfiguration.SMSSoap12);
            var sendRequest = new SendV2Request(new SendV2RequestBody(
                licenseNo, password, new ArrayOfString() { recipientPhoneNo ?? "" },
                "Test av SMS tjeneste var en suksess", null));
            var response = await smsClient.SendV2Async(sendRequest);

            if (response.Body.SendV2Result.Result == SendV2ResultEnum.OK)
            {
                return true;
            }
            // Unlike SendSMS, this also recognizes WrongPassword; it and an invalid license number
            // log the same settings warning.
            if (response.Body.SendV2Result.Result == SendV2ResultEnum.LicenceNoNotValid || response.Body.SendV2Result.Result == SendV2ResultEnum.WrongPassword)
            {
                Logger.GeneralLogger("*Incorrect setting* SMS service password is incorrect");
            }
            if (response.Body.SendV2Result.Result == SendV2ResultEnum.BalanceToLow)
            {
                Logger.GeneralLogger("No SMS left on this licenseNo");
            }
        }
        // Any non-OK result, and any number that fails the pattern, returns false.
        return false;
    }

}
