namespace DraleRel.Models.AuthorizationModels;

/// <summary>
/// Every string starts empty rather than null, so unset fields need no null checks.
/// </summary>
public class AuthorizationDTO
{
    public string LicenseNo { get; set; } = string.Empty;
    public int DepartmentNo { get; set; }
    public string Password { get; set; } = string.Empty;
    public string Server { get; set; } = string.Empty;
    public string Database { get; set; } = string.Empty;
    public string MachineKey { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string ProductKey { get; set; } = string.Empty;
    public string ApplicationVersion { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
}

public class AuthorizationResultDTO
{
    /// <summary>
    /// Empty until a reply fills it.
    /// </summary>
    public string JwtToken { get; set; } = string.Empty;
    public Packages PackageType { get; set; }
    public DateTime ExirationDate { get; set; }
}
