/*
 * Talks to a REST licensing service through one shared RestClient. Authorize posts the machine and
 * license details to log in, then stores the returned token and the encrypted package type in user
 * settings and publishes the outcome through static fields. OfflineValidation checks the stored
 * token's expiry claim without contacting the service. UpdatePackage and LogoutUser send that
 * stored token as a bearer header, so they rely on an earlier successful Authorize.
 * CreateKitchenLicense requests a new license and returns its text.
 */
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using DraleRel.DBUtilities;
using DraleRel.Models;
using DraleRel.Models.AuthorizationModels;
using DraleRel.Models.LicensingModels;
using RestSharp;

namespace DraleRel;

public static class LicenseCheck
{
    private static RestClient client = new RestClient(new RestClientOptions("https://auth-service.example/api"));
    /// <summary>
    /// Status of the latest Authorize response; HandleErrorResponse switches on this field, so it
    /// must be set before that call.
    /// </summary>
    public static HttpStatusCode StatusCode;

    /// <summary>
    /// Set by Authorize: true after an OK response, false after any other status, and left
    /// unchanged when an exception is thrown.
    /// </summary>
    public static bool OnlineValidated = false;
    public static bool OfflineValidated = false;
    public static string ApiMessage = string.Empty;
    public static string ExpirationMessage = string.Empty;
    
    public static async Task<bool> Authorize()
    {
        try
        {
            // The license number is read from the database only when none is cached in
            // GlobalVariables.
            if (string.IsNullOrWhiteSpace(GlobalVariables.LicenseNo)) GlobalVariables.LicenseNo = DBQueries.GetLicenseNo();

            // A DepartmentNo setting that does not parse as an integer is sent as 0.
            AuthorizationDTO authDTO = new AuthorizationDTO()
            {
                LicenseNo = GlobalVariables.LicenseNo,
                DepartmentNo = int.TryParse(Properties.Settings.Default.DepartmentNo, out var depNo) ? depNo : 0,
                Password = string.Empty,
                Server = Properties.Settings.Default.Server,
                Database = Properties.Settings.Default.Database,
                MachineKey = Properties.Settings.Default.MachineKey,
                MachineName = System.Environment.MachineName,
                ProductKey = GlobalVariables.ProductKey,
                ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Username = string.Empty
            };

            var request = new RestRequest("Authorization/Login", Method.Post);
            request.AddJsonBody(authDTO);

            var response = await client.ExecuteAsync<AuthorizationResultDTO>(request);

            // Cleared for every response so a message from an earlier failure does not linger; on
            // success it stays empty.
            ApiMessage = string.Empty;
            StatusCode = response.StatusCode;

            Logger.GeneralLogger($"Authorization response\nStatuscode:{StatusCode}.Message:{ApiMessage}");

            // Every non-OK status is a failure; the timer routine in AppContext treats false as a
            // failed attempt and retries.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                HandleErrorResponse(response);
                OnlineValidated = false;
                return false;
            }

            // The body is deserialized again with Newtonsoft.Json, and its values are then written
            // into the persisted settings.
            var result = JsonConvert.DeserializeObject<AuthorizationResultDTO>(response.Content);
            
            Properties.Settings.Default.JwtToken = result.JwtToken;
            // The package type is stored as its integer value in encrypted form, the same format
            // UpdatePackage writes.
            Properties.Settings.Default.Package = En_Decypt.PasswordHashing.Encrypt(((int)result.PackageType).ToString());
            Properties.Settings.Default.Save();

            SetExpirationDateMessage(result.ExirationDate);
            OnlineValidated = true;
            return true;
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger($"Login Authentication failed", ex);
            // Logged and then rethrown, so callers still receive the failure.
            throw;
        }
    }

    private static void HandleErrorResponse(RestResponse response)
    {
        // Switches on the StatusCode field, which Authorize sets to response.StatusCode just
        // before this call.
        switch (StatusCode)
        {
            case HttpStatusCode.Unauthorized: // Expired
                ApiMessage = "Lisensen din har utløpt.";
                break;
            case HttpStatusCode.Forbidden: // Inactive
                ApiMessage = "Denne lisensen er ikke aktiv eller har utløpt.\nTa kontakt med din forhandler for å forlenge lisensen";
                break;
            case HttpStatusCode.Conflict: // Maximum Users reached
                ApiMessage = "Det er for øyeblikket for mange brukere aktivte samtidig.\nBestill flere brukere eller skru av skjermer som ikke er i bruk.";
                break;
            default:
                // Other statuses use the body, or the transport error message when the body is
                // blank, with double quotes removed; if both are missing ApiMessage becomes null.
                ApiMessage = string.IsNullOrWhiteSpace(response.Content) ?
                    response.ErrorMessage?.Replace("\"", "")
                    : response.Content.Replace("\"", "");
                break;
        }
    }

    public static void OfflineValidation()
    {
        var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
        if (string.IsNullOrWhiteSpace(Properties.Settings.Default.JwtToken))
        {
            return;
        }
        // A token stored with a scheme prefix such as "Bearer abc" is split on the space and the
        // second part is read; a bare token is used as is.
        var jwtTokenString = Properties.Settings.Default.JwtToken.Contains(' ') ?
            Properties.Settings.Default.JwtToken.Split(' ')[1]
            : Properties.Settings.Default.JwtToken;
        var token = handler.ReadJwtToken(jwtTokenString);

        // The exp claim holds seconds since the Unix epoch. When the claim is missing or not
        // numeric, OfflineValidated keeps its previous value.
        var expirationDateMilliSeconds = token.Claims.FirstOrDefault(x => x.Type == "exp")?.Value;

        if (double.TryParse(expirationDateMilliSeconds, out double seconds))
        {
            var time = new DateTime(1970, 1, 1);
            time = time.AddSeconds(seconds);
            // ToLocalTime treats the unspecified-kind epoch value as UTC, so both sides of the
            // comparison are local time.
            OfflineValidated = time.ToLocalTime() >= DateTime.Now;
        }
    }

    public static void SetExpirationDateMessage(DateTime expirationDate)
    {
        // The message is set only when expiry is less than 14 days away, and otherwise keeps its
        // previous value. Days truncates toward zero, so an expiry 3.9 days ahead reads as 3 days
        // and a past expiry gives a negative count.
        if (DateTime.Now.AddDays(14) > expirationDate)
        {
            var expireDays = (expirationDate - DateTime.Now).Days;
            ExpirationMessage = $"Din lisens utløper om {expireDays} dager.";
        }
    }
    public static async Task<bool> UpdatePackage(Packages packageId)
    {
        try
        {
            var package = new PackageDTO()
            {
                LicenseNo = GlobalVariables.LicenseNo,
                ProductKey = GlobalVariables.ProductKey,
                DepartmentNo = int.TryParse(Properties.Settings.Default.DepartmentNo, out int depNo) ? depNo : 0,
                PackageId = (int)packageId
            };

            var request = new RestRequest("Package/Update", Method.Post);
            request.AddHeader("Authorization", "Bearer " + Properties.Settings.Default.JwtToken);
            request.AddJsonBody(package);

            var response = await client.ExecuteAsync(request);

            // On OK the settings take the requested package id; no value is read from the
            // response.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Properties.Settings.Default.Package = En_Decypt.PasswordHashing.Encrypt(package.PackageId.ToString());
                Properties.Settings.Default.Save();
                return true;
            }

            Logger.GeneralLogger($"Warning! Noe gikk galt under oppdatering av pakke for kunden.\n{response.Content}");
            return false;
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger("Failed to update Package", ex);
            return false;
        }
    }

    public static async Task LogoutUser()
    {
        AuthorizationDTO authDTO = new AuthorizationDTO()
        {
            LicenseNo = GlobalVariables.LicenseNo,
            Server = Properties.Settings.Default.Server,
            Database = Properties.Settings.Default.Database,
            MachineKey = Properties.Settings.Default.MachineKey,
            MachineName = Environment.MachineName,
            ProductKey = GlobalVariables.ProductKey,
            ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
        };

        // Failures are logged and not thrown, so callers need no error handling.
        try
        {
            var request = new RestRequest("Authorization/Logout", Method.Post);
            request.AddHeader("Authorization", "Bearer " + Properties.Settings.Default.JwtToken);
            request.AddJsonBody(authDTO);
            var response = await client.ExecuteAsync<string>(request);

            // A non-OK status and a transport error both produce only a warning log.
            if (response.StatusCode != HttpStatusCode.OK || response.ResponseStatus == ResponseStatus.Error)
            {
                Logger.GeneralLogger("Warning! Kunne ikke logge ut denne brukeren");
            }
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger($"Could not logout this user: {authDTO.MachineKey}", ex);
        }
    }

    public static async Task<string> CreateKitchenLicense(Packages pack, int users)
    {
        try
        {
            var license = new LicenseServiceDTO()
            {
                LicenseNo = GlobalVariables.LicenseNo ?? DBQueries.GetLicenseNo(),
                DepartmentNo = int.TryParse(Properties.Settings.Default.DepartmentNo, out int depNo) ? depNo : 0,
                PackageID = (int)pack,
                PackageType = pack,
                UserCount = users
            };

            var request = new RestRequest("Service/CreateLicense", Method.Post);
            request.AddJsonBody(license);
            var response = await client.ExecuteAsync<string>(request);

            // Any 2xx status counts as success and the JSON string's surrounding quotes are
            // trimmed. Any other status throws, and the catch logs and rethrows, so callers always
            // see an exception on failure.
            if (response.IsSuccessStatusCode)
            {
                return response.Content.Trim('"');
            }

            throw new Exception("Could not create license");
        }
        catch (Exception ex)
        {
            Logger.ExceptionLogger("Could not create license", ex);
            throw;
        }
    }
}
